using System.Threading;
using System.Threading.Tasks;
using Umbrella.PF.Protocol.Port9100;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Talks to a device's print port (TCP 9100 on the network) for the deploy engine: sends a
    /// request and reads what the device writes back, within the timeout.
    /// </summary>
    public class SettingCommunicator
    {
        private readonly int _timeoutMsec;

        public SettingCommunicator(int timeoutMsec)
        {
            _timeoutMsec = timeoutMsec;
        }

        /// <summary>What came back; Bytes is null when the device could not be reached.</summary>
        public class Reply
        {
            public byte[] Bytes { get; set; }
        }

        public Task<Reply> Read(DeviceProfile device, byte[] request, CancellationToken? token)
        {
            return Retrieve(device, request, token ?? CancellationToken.None);
        }

        public Task<Reply> Retrieve(DeviceProfile device, byte[] request, CancellationToken token)
        {
            return Task.Run(() =>
            {
                token.ThrowIfCancellationRequested();
                byte[] received = null;
                if (device?.Interface?.Connection != DeviceInterface.ConnectionType.Network_IPv4
                    || !new P9100 { ReadTimeout = _timeoutMsec, WriteTimeout = _timeoutMsec }.Send(request, ref received, device.Interface.IPAddress, true))
                {
                    return new Reply();
                }
                return new Reply { Bytes = received };
            }, token);
        }

        /// <summary>Reads and drops what the device still has to say, so a new request starts clean.</summary>
        public async Task EmptyBuffer(DeviceProfile device, CancellationToken token)
        {
            await Retrieve(device, new byte[0], token).ConfigureAwait(false);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using StreamJsonRpc;

namespace Umbrella.Common.ApplicationCommunication.NamedPipe
{
    /// <summary>
    /// The service's end of "UmbrellaRpcPipe". A program opens the pipe and first sends one line
    /// naming the protocol ("rpc"); the receiver then serves JSON-RPC on the same connection until
    /// the program closes it.
    /// </summary>
    public class NamedPipeServerRpcManager
    {
        private readonly List<NamedPipeServerRpc> _servers;

        public NamedPipeServerRpcManager(int count, Func<string, NamedPipeServerRpc, Task> received)
        {
            _servers = Enumerable.Range(0, count).Select(_ => new NamedPipeServerRpc(received)).ToList();
            _servers.ForEach(server => server.Start());
        }

        public void Close()
        {
            _servers.ForEach(server => server.Close());
        }
    }

    /// <summary>
    /// One server instance of "UmbrellaRpcPipe".
    /// </summary>
    public class NamedPipeServerRpc
    {
        private readonly Func<string, NamedPipeServerRpc, Task> _received;
        private NamedPipeServerStream _stream;
        private bool _closed;

        public NamedPipeServerRpc(Func<string, NamedPipeServerRpc, Task> received)
        {
            _received = received;
        }

        public void Start()
        {
            _stream = NamedPipeServer.CreateStream(NamedPipeConfig.RpcPipeName);
            _ = Task.Run(ListenAsync);
        }

        private async Task ListenAsync()
        {
            while (!_closed)
            {
                try
                {
                    await _stream.WaitForConnectionAsync().ConfigureAwait(false);
                    await _received(await ReadLineAsync().ConfigureAwait(false), this).ConfigureAwait(false);
                }
                catch (Exception) when (!_closed)
                {
                    // A broken connection ends this request; the instance is renewed below.
                }
                catch (Exception)
                {
                    return;
                }

                lock (this)
                {
                    _stream.Dispose();
                    if (_closed)
                    {
                        return;
                    }

                    _stream = NamedPipeServer.CreateStream(NamedPipeConfig.RpcPipeName);
                }
            }
        }

        /// <summary>
        /// Reads the opening line byte by byte, so nothing of the JSON-RPC traffic behind it is taken.
        /// </summary>
        private async Task<string> ReadLineAsync()
        {
            var line = new List<byte>();
            var one = new byte[1];
            while (await _stream.ReadAsync(one, 0, 1).ConfigureAwait(false) == 1 && one[0] != '\n')
            {
                line.Add(one[0]);
            }

            return Encoding.UTF8.GetString(line.ToArray());
        }

        /// <summary>
        /// Serves the target's public methods over JSON-RPC until the program disconnects.
        /// </summary>
        public async Task ResponseToRpcRequestsAsync(object target)
        {
            using (var rpc = JsonRpc.Attach(_stream, target))
            {
                await rpc.Completion.ConfigureAwait(false);
            }
        }

        public void Close()
        {
            lock (this)
            {
                _closed = true;
                _stream?.Dispose();
            }
        }
    }
}

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Common.DeviceControl
{
    public enum BrConnectionDirection
    {
        Input,
        Output,
        Both,
    }

    /// <summary>A byte connection to a device's print port, over the network or USB.</summary>
    public interface IBrConnection
    {
        void Close();
        void SetTimeout(int mSec, BrConnectionDirection connection);
        void Shutdown(BrConnectionDirection connection);
        int Read(byte[] buffer, int offset, int length);
        int Write(byte[] buffer, int offset, int length);
    }
}

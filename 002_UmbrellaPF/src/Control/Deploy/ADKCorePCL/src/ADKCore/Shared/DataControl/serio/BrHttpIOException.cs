namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.serio
{
    using System;

    /// <summary>
    /// A failed or interrupted I/O operation over HTTP with the device.
    /// </summary>
    public class BrHttpIOException : Exception
    {
        public BrHttpIOException()
        {
        }

        public BrHttpIOException(string message, Exception cause) : base(message, cause)
        {
        }
    }

    /// <summary>
    /// Values shared by the SERIO controls.
    /// </summary>
    public static class BrSerioControlUtility
    {
        /// <summary>The status code of an error that carries none.</summary>
        public const int INVALID = -1;
    }
}

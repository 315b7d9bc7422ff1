using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Umbrella.PF.Protocol.UsbPort
{
    /// <summary>
    /// The calls into the printer maker's USB port library brlm03a.dll, which opens an installed
    /// printer's USB port by printer name and reads and writes it. Every call returns one of the
    /// result codes below; where the library is not installed (any machine but the maker's
    /// Windows install) the calls give ErrBrOpenLmPrinter / ErrBrGetLmPort.
    /// </summary>
    public static class Brlm03aCaller
    {
        public const int Success = 0;
        public const int ErrBrOpenLmPrinter = -1;
        public const int ErrBrGetLmPort = -2;
        public const int ErrBrReadPort = -3;
        public const int ErrBrWritePort = -4;
        public const int ErrTimeout = -5;

        private const string Library = "brlm03a.dll";
        private const int ReadInterval = 100;

        [DllImport(Library, CharSet = CharSet.Unicode, EntryPoint = "BrOpenLmPrinter")]
        private static extern IntPtr NativeOpen(string printerName);

        [DllImport(Library, EntryPoint = "BrCloseLmPrinter")]
        private static extern int NativeClose(IntPtr hPrinter);

        [DllImport(Library, EntryPoint = "BrWriteLmPort")]
        private static extern int NativeWrite(IntPtr hPrinter, byte[] data, int length, out int written);

        [DllImport(Library, EntryPoint = "BrReadLmPort")]
        private static extern int NativeRead(IntPtr hPrinter, byte[] buffer, int length, out int read);

        /// <summary>Opens the USB port of an installed printer; new IntPtr(-1) when it can't.</summary>
        public static IntPtr BrOpenLmPrinter(string printerName)
        {
            try
            {
                var handle = NativeOpen(printerName);
                return handle == IntPtr.Zero ? new IntPtr(-1) : handle;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is BadImageFormatException)
            {
                return new IntPtr(-1);
            }
        }

        public static int BrCloseLmPrinter(IntPtr hPrinter)
        {
            try
            {
                return NativeClose(hPrinter);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is BadImageFormatException)
            {
                return ErrBrOpenLmPrinter;
            }
        }

        /// <summary>Writes the data; errorCode is Success or the failing step's code.</summary>
        public static bool WriteToPrinter(string printerName, IntPtr hPrinter, byte[] data, out int errorCode)
        {
            errorCode = Write(hPrinter, data);
            return errorCode == Success;
        }

        /// <summary>
        /// Writes a PJL request and reads its answer until the form feed that ends a PJL answer,
        /// or until timeoutSec pass (result ErrTimeout, with what was read so far).
        /// </summary>
        public static bool GetReadBackFromPrinter(string printerName, IntPtr hPrinter, byte[] data, out byte[] readBack, out int result, int timeoutSec)
        {
            return Exchange(hPrinter, data, timeoutSec, read => read.Contains((byte)'\f'), out readBack, out result);
        }

        /// <summary>
        /// Writes a PML request for count OIDs and reads the answer until the port has nothing more
        /// to give after some data, or until timeoutSec pass.
        /// </summary>
        public static bool GetReadBackFromPml(string printerName, IntPtr hPrinter, byte[] data, int count, out byte[] readBack, out int result, int timeoutSec)
        {
            return Exchange(hPrinter, data, timeoutSec, null, out readBack, out result);
        }

        /// <summary>
        /// Writes data and reads the answer. A null endCheck ends the read at the first empty read
        /// after some data.
        /// </summary>
        public static bool Exchange(IntPtr hPrinter, byte[] data, int timeoutSec, Func<List<byte>, bool> endCheck, out byte[] readBack, out int result)
        {
            readBack = null;
            result = Write(hPrinter, data);
            if (result != Success)
            {
                return false;
            }

            var received = new List<byte>();
            var buffer = new byte[4096];
            var watch = Stopwatch.StartNew();
            while (true)
            {
                int read;
                try
                {
                    if (NativeRead(hPrinter, buffer, buffer.Length, out read) == 0)
                    {
                        result = ErrBrReadPort;
                        return false;
                    }
                }
                catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is BadImageFormatException)
                {
                    result = ErrBrGetLmPort;
                    return false;
                }

                received.AddRange(buffer.Take(read));
                readBack = received.ToArray();
                if (endCheck != null ? endCheck(received) : read == 0 && received.Count > 0)
                {
                    return true;
                }

                if (watch.Elapsed.TotalSeconds >= timeoutSec)
                {
                    result = ErrTimeout;
                    return false;
                }

                if (read == 0)
                {
                    Thread.Sleep(ReadInterval);
                }
            }
        }

        private static int Write(IntPtr hPrinter, byte[] data)
        {
            try
            {
                return NativeWrite(hPrinter, data, data.Length, out var written) != 0 && written == data.Length ? Success : ErrBrWritePort;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException || ex is BadImageFormatException)
            {
                return ErrBrGetLmPort;
            }
        }
    }
}

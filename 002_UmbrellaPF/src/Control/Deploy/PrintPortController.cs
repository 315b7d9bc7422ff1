/*
 * Opens a byte channel to a device over TCP or USB and exposes it through WriteData and ReadData.
 * Connect must succeed first: it builds a socket for the device's connection type and wraps it in
 * one of two IBrConnection adapters. Both adapters return 0 for a timed-out read or write and
 * throw on other errors; WriteData and ReadData turn every exception into -1. The cancellation
 * token given at construction aborts Connect, is checked before each transfer, and shuts the open
 * connection down when it fires.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.SymeFen;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.Common.DeviceControl;

namespace Umbrella.PF.Control.Deploy
{
    public class PrintPortController : IDisposable
    {
        /// <summary>
        /// Milliseconds, applied only inside Connect, so setting them after Connect does not change
        /// the open connection.
        /// </summary>
        public int ReadTimeout { get; set; } = 100;
        public int WriteTimeout { get; set; } = 100;

        /// <summary>
        /// Checked in Connect, WriteData and ReadData, and registered in Connect to shut the
        /// connection down on cancellation.
        /// </summary>
        private CancellationToken _cancelToken;
        /// <summary>
        /// Null until Connect succeeds; Dispose closes it and sets it back to null.
        /// </summary>
        private IBrConnection _connection;

        private bool _mDisposed;

        public PrintPortController(CancellationToken token)
        {
            _cancelToken = token;
        }

        public async Task<bool> Connect(DeviceProfile device, bool networkCheckSerial = true)
        {
            try
            {
                // This exception and every other failure below reach the catch at the end, so
                // Connect reports failure only through false.
                if (device?.Interface == null)
                {
                    throw new ArgumentNullException();
                }

                if (device.Interface.Connection == DeviceInterface.ConnectionType.Network_IPv4)
                {
                    (bool result,int error) = (true, 0);
                    // When false, the serial check is skipped and result stays true, so the socket
                    // is opened right away.
                    if (networkCheckSerial)
                    {
                        (result, error) = await DeviceSearcher.ValidateDeviceConnection(device.Interface.IPAddress, device.SerialNumber);
                        SettingDebugger.Instance[device].WriteLineAsync(SettingLogger.LogLevel.Trace,
                            $"[PrintPortController] ret.error is {error}").Wait();
                    }

                    if (result)
                    {
                        SettingDebugger.Instance[device].WriteLineAsync(
                            SettingLogger.LogLevel.Trace, "[PrintPortController] Connect to " + device.Interface.IPAddress).Wait();
                        Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        IAsyncResult asyncResult = socket.BeginConnect(device.Interface.IPAddress, 9100, null, null);
                       
                        // Up to 60 waits of 1000 ms, about 60 s in all; cancellation is checked
                        // before each wait and closes the socket before throwing.
                        int count = 60;
                        for (; count > 0; count--)
                        {
                            if (_cancelToken.IsCancellationRequested)
                            {
                                socket.Close();
                                _cancelToken.ThrowIfCancellationRequested();
                            }
                            if (asyncResult.AsyncWaitHandle.WaitOne(1000, true))
                                break;
                        }
                        // Logs the waits left: a connection on the first wait logs 60, a full
                        // timeout logs 0.
                        SettingDebugger.Instance[device].WriteLineAsync(SettingLogger.LogLevel.Debug,
                            $"[PrintPortController] Connection Loop Count : {count}").Wait();

                        // Checking Connected catches both a timeout and a connect attempt that
                        // completed with an error.
                        if (!socket.Connected)
                        {
                            socket.Close();
                            // Thrown only to reach the catch, which logs it and returns false.
                            throw new Exception();
                        }
                        _connection = new BrNetworkConnection(socket);
                        _connection.SetTimeout(ReadTimeout, BrConnectionDirection.Input);
                        _connection.SetTimeout(WriteTimeout, BrConnectionDirection.Output);
                        // On cancellation the registered callback shuts both directions; for TCP
                        // this makes pending and later Receive or Send calls fail, so ReadData and
                        // WriteData return -1.
                        _cancelToken.Register(() => { _connection?.Shutdown(BrConnectionDirection.Both); });
                        return true;
                    }
                }
                else if (device.Interface.Connection == DeviceInterface.ConnectionType.USB)
                {
                    SettingDebugger.Instance[device].WriteLineAsync(SettingLogger.LogLevel.Trace, "[PrintPortController] Connect to USB").Wait();
                    BrUsbPrintSocket sock = new BrUsbPrintSocket();
                    // Cancellation is checked before the USB open, which has no cancel check of
                    // its own here.
                    _cancelToken.ThrowIfCancellationRequested();
                    if (sock.Connect(device.Interface.VendorID,
                            device.Interface.ProductID, device.SerialNumber))
                    {
                        _connection = new BrUsbConnection(sock);
                        _connection.SetTimeout(ReadTimeout, BrConnectionDirection.Input);
                        _connection.SetTimeout(WriteTimeout, BrConnectionDirection.Output);
                        _cancelToken.Register(() => { _connection?.Shutdown(BrConnectionDirection.Both); });
                        return true;
                    }
                    else
                    {
                        // The USB socket is closed when it could not be opened for this vendor,
                        // product and serial.
                        sock.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Cancellation (OperationCanceledException), a null argument and connect failures
                // all end here and are logged by message only.
                Umbrella.Common.Log.Logger.Error(Umbrella.Common.Data.Log.LogCategory.Device, ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Returns the bytes written, 0 when the adapter timed out, or -1 on cancellation, on any
        /// exception, or when Connect has not succeeded and _connection is null.
        /// </summary>
        public int WriteData(byte[] data, int offset, int length)
        {
            try
            {
                _cancelToken.ThrowIfCancellationRequested();
                return _connection.Write(data, offset, length);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Same contract as WriteData: bytes read, 0 on timeout, -1 on cancellation or any failure.
        /// </summary>
        public int ReadData(byte[] data, int offset, int length)
        {
            try
            {
                _cancelToken.ThrowIfCancellationRequested();
                return _connection.Read(data, offset, length);
            }
            catch (Exception)
            {
                return -1;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only Dispose(true) closes the connection; the finalizer path sets the flag without
        /// touching _connection, following the standard dispose pattern. Repeated calls do nothing.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (!_mDisposed)
            {
                if (isDisposing)
                {
                    if (_connection != null)
                    {
                        _connection.Close();
                        _connection = null;
                    }
                }

                _mDisposed = true;
            }
        }

        ~PrintPortController()
        {
            Dispose(false);
        }

        /// <summary>
        /// Gives the USB print socket the same interface as the TCP one: zero-byte results are
        /// retried every 10 ms until the timeout budget runs out, and shutdown is kept as flags
        /// checked at the start of each Read or Write.
        /// </summary>
        private class BrUsbConnection : IBrConnection
        {
            private readonly BrUsbPrintSocket _socket;
            private bool _readShutdown = false;
            private bool _writeShutdown = false;
            private int _readTimeout = 100;
            private int _writeTimeout = 100;

            /// <summary>
            /// Polling step in milliseconds for the retry loops in Read and Write.
            /// </summary>
            private static readonly int BASE_IO_WAITTIME = 10;

            public BrUsbConnection(BrUsbPrintSocket sock)
            {
                _socket = sock ?? throw new ArgumentNullException();
            }

            public void Close()
            {
                _socket.Close();
            }

            public void SetTimeout(int mSec, BrConnectionDirection connection)
            {
                switch (connection)
                {
                    case BrConnectionDirection.Input:
                        _readTimeout = mSec;
                        break;
                    case BrConnectionDirection.Output:
                        _writeTimeout = mSec;
                        break;

                    case BrConnectionDirection.Both:
                        _readTimeout = mSec;
                        _writeTimeout = mSec;
                        break;
                    default:
                        break;
                }
            }

            /// <summary>
            /// Only sets flags; a Read or Write already in its retry loop does not check them and
            /// runs to its end.
            /// </summary>
            public void Shutdown(BrConnectionDirection connection)
            {
                switch (connection)
                {
                    case BrConnectionDirection.Input:
                        _readShutdown = true;
                        break;
                    case BrConnectionDirection.Output:
                        _writeShutdown = true;
                        break;

                    case BrConnectionDirection.Both:
                        _readShutdown = true;
                        _writeShutdown = true;
                        break;
                    default:
                        break;
                }
            }

            public int Read(byte[] buffer, int offset, int length)
            {
                if (_readShutdown)
                {
                    // After shutdown every read throws, which ReadData turns into -1.
                    throw new SocketException();
                }

                int length2 = _socket.Read(buffer, offset, length);

                if (length2 > 0)
                {
                    return length2;
                }
                else if (length2 == 0 && _readTimeout > BASE_IO_WAITTIME)
                {
                    // Retries _readTimeout / 10 times, rounded down: a 100 ms timeout gives 10
                    // retries of 10 ms, 25 ms gives 2.
                    for (int i = _readTimeout / BASE_IO_WAITTIME; i > 0; --i)
                    {
                        Task.Delay(BASE_IO_WAITTIME).Wait();
                        length2 = _socket.Read(buffer, offset, length);
                        if (length2 > 0)
                        {
                            return length2;
                        }
                        else if (length2 < 0)
                        {
                            throw new SocketException();
                        }
                    }

                    // No data within the budget gives 0, the same result as a TCP receive timeout.
                    return 0;
                }
                else
                {
                    // A negative first result, or a zero result with a timeout of 10 ms or less,
                    // throws; e.g. ReadTimeout 10 with no data throws instead of returning 0.
                    throw new SocketException();
                }
            }

            /// <summary>
            /// Mirrors Read: the same shutdown check, the same 10 ms retry budget from
            /// _writeTimeout, and the same 0 and exception results.
            /// </summary>
            public int Write(byte[] buffer, int offset, int length)
            {
                if (_writeShutdown)
                {
                    throw new SocketException();
                }

                int length2 = _socket.Write(buffer, offset, length);

                if (length2 > 0)
                {
                    return length2;
                }
                else if (length2 == 0 && _writeTimeout > BASE_IO_WAITTIME)
                {
                    for (int i = _writeTimeout / BASE_IO_WAITTIME; i > 0; --i)
                    {
                        Task.Delay(BASE_IO_WAITTIME).Wait();
                        length2 = _socket.Write(buffer, offset, length);
                        if (length2 > 0)
                        {
                            return length2;
                        }
                        else if (length2 < 0)
                        {
                            throw new SocketException();
                        }
                    }

                    return 0;
                }
                else
                {
                    throw new SocketException();
                }
            }
        }

        /// <summary>
        /// Adapts a connected TCP socket: timeouts map to the socket's send and receive timeout
        /// options, shutdown maps to Socket.Shutdown, and a timed-out transfer returns 0 instead of
        /// throwing.
        /// </summary>
        private class BrNetworkConnection : IBrConnection
        {
            private readonly Socket _socket;

            private System.Threading.ManualResetEvent _readEvent = new System.Threading.ManualResetEvent(false);

            public BrNetworkConnection(Socket sock)
            {
                _socket = sock ?? throw new ArgumentNullException();
            }

            public void Close()
            {
                _socket.Close();
            }

            public void SetTimeout(int mSec, BrConnectionDirection connection)
            {
                switch (connection)
                {
                    case BrConnectionDirection.Input:
                        // mSec is passed through in milliseconds.
                        _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, mSec);
                        break;
                    case BrConnectionDirection.Output:
                        _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, mSec);
                        break;

                    case BrConnectionDirection.Both:
                        _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, mSec);
                        _socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, mSec);
                        break;
                    default:
                        break;
                }
            }

            public void Shutdown(BrConnectionDirection connection)
            {
                switch (connection)
                {
                    case BrConnectionDirection.Input:
                        _socket.Shutdown(SocketShutdown.Receive);
                        break;
                    case BrConnectionDirection.Output:
                        _socket.Shutdown(SocketShutdown.Send);
                        break;

                    case BrConnectionDirection.Both:
                        _socket.Shutdown(SocketShutdown.Both);
                        break;
                    default:
                        break;
                }
            }

            public int Read(byte[] buffer, int offset, int length)
            {
                try
                {
                    return _socket.Receive(buffer, offset, length, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    // Only a timeout becomes 0; other socket errors, such as those after a
                    // cancellation shutdown, are rethrown and end up as -1 in ReadData.
                    if (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                        return 0;
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            public int Write(byte[] buffer, int offset, int length)
            {
                try
                {
                    return _socket.Send(buffer, offset, length, SocketFlags.None);
                }
                catch (SocketException ex)
                {
                    // Same mapping as Read: a send timeout gives 0, every other socket error is
                    // rethrown for WriteData to turn into -1.
                    if (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                        return 0;
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }
    }
}

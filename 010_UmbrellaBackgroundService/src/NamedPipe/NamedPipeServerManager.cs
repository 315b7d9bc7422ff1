using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Umbrella.Common.ApplicationCommunication.NamedPipe
{
    /// <summary>
    /// The service's end of "UmbrellaPipe": a number of server instances, each waiting for one
    /// program at a time. Commands travel as UTF-16 JSON text; every packet read is handed to the
    /// receiver with the id of the instance it came in on.
    /// </summary>
    public class NamedPipeServerManager
    {
        private readonly List<NamedPipeServer> _servers;

        public NamedPipeServerManager(int count, Action<int, byte[]> received)
        {
            _servers = Enumerable.Range(0, count).Select(id => new NamedPipeServer(id, received)).ToList();
            _servers.ForEach(server => server.Start());
        }

        /// <summary>
        /// Sends the text to every connected program.
        /// </summary>
        public void Write(string message)
        {
            _servers.ForEach(server => server.Write(message));
        }

        /// <summary>
        /// Passes the text on to the other programs: all connected ones except the one on the given
        /// instance, which sent the change.
        /// </summary>
        public void Write(int pipeId, string message)
        {
            _servers.Where(server => server.PipeId != pipeId).ToList().ForEach(server => server.Write(message));
        }

        public void Close()
        {
            _servers.ForEach(server => server.Close());
        }
    }

    /// <summary>
    /// One server instance of "UmbrellaPipe"; after a program disconnects it waits for the next.
    /// </summary>
    public class NamedPipeServer
    {
        private readonly Action<int, byte[]> _received;
        private readonly object _writeLock = new object();
        private NamedPipeServerStream _stream;
        private bool _closed;

        public NamedPipeServer(int pipeId, Action<int, byte[]> received)
        {
            PipeId = pipeId;
            _received = received;
        }

        public int PipeId { get; }

        public void Start()
        {
            _stream = CreateStream(NamedPipeConfig.PipeName);
            _ = Task.Run(ListenAsync);
        }

        internal static NamedPipeServerStream CreateStream(string pipeName)
        {
            return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeConfig.MaxConnect, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        private async Task ListenAsync()
        {
            var buffer = new byte[4096];
            while (!_closed)
            {
                try
                {
                    await _stream.WaitForConnectionAsync().ConfigureAwait(false);
                    int count;
                    while ((count = await _stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                    {
                        _received(PipeId, buffer.Take(count).ToArray());
                    }
                }
                catch (Exception) when (!_closed)
                {
                    // The program went away mid-read; the instance is renewed below.
                }
                catch (Exception)
                {
                    return;
                }

                lock (_writeLock)
                {
                    _stream.Dispose();
                    if (_closed)
                    {
                        return;
                    }

                    _stream = CreateStream(NamedPipeConfig.PipeName);
                }
            }
        }

        public void Write(string message)
        {
            var bytes = Encoding.Unicode.GetBytes(message);
            lock (_writeLock)
            {
                if (_closed || !_stream.IsConnected)
                {
                    return;
                }

                try
                {
                    _stream.Write(bytes, 0, bytes.Length);
                    _stream.Flush();
                }
                catch (IOException)
                {
                    // The program disconnected; the listener renews the instance.
                }
            }
        }

        public void Close()
        {
            lock (_writeLock)
            {
                _closed = true;
                _stream?.Dispose();
            }
        }
    }
}

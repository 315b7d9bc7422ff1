using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

// A local SMTP sink on 127.0.0.1 for the mail tests: it accepts every message and keeps its
// envelope and DATA text.
public sealed class SmtpSink : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port; Port reads it back once the listener has started.
    /// </summary>
    private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    public BlockingCollection<(string From, string To, string Data)> Messages { get; } = new BlockingCollection<(string, string, string)>();
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public SmtpSink()
    {
        _listener.Start();
        // The accept loop runs unawaited until Dispose stops the listener.
        Task.Run(Accept);
    }

    private async Task Accept()
    {
        while (true)
        {
            TcpClient client;
            // Stopping the listener makes the pending accept throw ObjectDisposedException, which
            // ends the loop.
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (ObjectDisposedException) { return; }
            // Each connection is served on its own task, so a slow client never holds up the next
            // accept.
            _ = Task.Run(() => Serve(client));
        }
    }

    private void Serve(TcpClient client)
    {
        using (client)
        using (var stream = client.GetStream())
        using (var reader = new StreamReader(stream, Encoding.ASCII))
        using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
        {
            string from = null, to = null, line;
            writer.WriteLine("220 localhost");
            while ((line = reader.ReadLine()) != null)
            {
                // The verb is matched without case, as SMTP commands are.
                var verb = line.Split(' ')[0].ToUpperInvariant();
                if (verb == "MAIL") from = line.Substring(line.IndexOf(':') + 1).Trim();
                if (verb == "RCPT") to = line.Substring(line.IndexOf(':') + 1).Trim();
                if (verb == "DATA")
                {
                    writer.WriteLine("354 go ahead");
                    // DATA text is kept up to the lone "." line; lines starting with a dot are
                    // kept as sent.
                    var data = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".") data.AppendLine(line);
                    // The message is stored before the 250 reply, so the client sees acceptance
                    // only once the message is in the collection.
                    Messages.Add((from, to, data.ToString()));
                }
                if (verb == "QUIT") { writer.WriteLine("221 bye"); return; }
                // Every other command gets 250; after DATA this reply accepts the message.
                writer.WriteLine("250 ok");
            }
        }
    }

    /// <summary>
    /// The port was free a moment ago and nothing listens on it now, so a connection to it is
    /// refused.
    /// </summary>
    public static int ClosedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// Stopping the listener ends the accept loop; connections already accepted stay open.
    /// </summary>
    public void Dispose() => _listener.Stop();
}

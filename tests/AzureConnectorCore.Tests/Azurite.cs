using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Azure.Core.Pipeline;

// Starts Azurite (tests/node_modules, from tests/package.json) on 127.0.0.1 with the
// development-storage account, on free ports, for the tests of this assembly.
// The helpers keep only the scheme and host of the URI they are given, and the table SDK takes
// a SAS token over HTTPS only. So the tests name the account in production-style HTTPS hosts
// under the reserved ".localhost" domain, and reach Azurite through the proxy argument the
// helpers take, as a program behind a proxy reaches Azure: a small CONNECT tunnel here stands in
// for the proxy. Azurite serves HTTPS with a self-signed certificate made by openssl, trusted in
// the current user's Mono store of trusted roots while the tests run.
public sealed class Azurite : IDisposable
{
    public const string Account = "devstoreaccount1";
    public const string Key = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
    public const string BlobHost = Account + ".blob.localhost", TableHost = Account + ".table.localhost";
    private readonly Process _process;
    private readonly string _certDir, _trusted;
    private readonly TcpListener _proxy = new TcpListener(IPAddress.Loopback, 0);
    private int BlobPort { get; } = FreePort();
    private int TablePort { get; } = FreePort();

    public Azurite()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        string script = null;
        while (dir != null && !File.Exists(script = Path.Combine(dir.FullName, "node_modules", "azurite", "dist", "src", "azurite.js")))
            dir = dir.Parent;
        if (dir == null)
            throw new InvalidOperationException("Azurite is not installed: run `npm ci --prefix tests`.");

        string certDir = _certDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "azurite-" + Guid.NewGuid())).FullName;
        string cert = Path.Combine(certDir, "cert.pem"), key = Path.Combine(certDir, "key.pem");
        Run("openssl", $"req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN={Account}/OU={Guid.NewGuid():N} " +
            $"-addext subjectAltName=DNS:{BlobHost},DNS:{TableHost} -keyout \"{key}\" -out \"{cert}\"").WaitForExit();
        // Mono's TLS reads the user's trusted roots from this folder, one PEM file per subject hash;
        // the random OU keeps fixtures of test projects running side by side from replacing each other's.
        var hash = Run("openssl", $"x509 -hash -noout -in \"{cert}\"");
        string trust = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "new-certs", "Trust")).FullName;
        _trusted = Path.Combine(trust, hash.StandardOutput.ReadToEnd().Trim() + ".0");
        File.Copy(cert, _trusted, true);

        _process = Run("node", $"\"{script}\" --silent --inMemoryPersistence --cert \"{cert}\" --key \"{key}\" " +
            $"--blobHost 127.0.0.1 --blobPort {BlobPort} --tableHost 127.0.0.1 --tablePort {TablePort} --queuePort {FreePort()}");
        WaitFor(BlobPort);
        WaitFor(TablePort);
        _proxy.Start();
        Task.Run(Tunnel);
    }

    public IWebProxy Proxy => new WebProxy("127.0.0.1", ((IPEndPoint)_proxy.LocalEndpoint).Port);

    // Options for the SDK clients that set up containers and tables, through the same proxy.
    public T Via<T>(T options) where T : ClientOptions
    {
        options.Transport = new HttpClientTransport(new HttpClientHandler { Proxy = Proxy });
        return options;
    }

    private static Process Run(string file, string args) =>
        Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = file == "openssl", RedirectStandardOutput = file == "openssl" });

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private void WaitFor(int port)
    {
        for (int i = 0; i < 300 && !_process.HasExited; i++)
        {
            try { using (new TcpClient("127.0.0.1", port)) return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        throw new InvalidOperationException($"Azurite did not listen on port {port}.");
    }

    // Answers each "CONNECT host:443" and joins the client to Azurite's port for that host.
    private async Task Tunnel()
    {
        while (true)
        {
            TcpClient client;
            try { client = await _proxy.AcceptTcpClientAsync(); }
            catch (ObjectDisposedException) { return; }
            _ = Task.Run(async () =>
            {
                using (client)
                {
                    var fromClient = client.GetStream();
                    var head = new StringBuilder();
                    while (!head.ToString().EndsWith("\r\n\r\n"))
                    {
                        int b = fromClient.ReadByte();
                        if (b < 0) return;
                        head.Append((char)b);
                    }
                    using (var server = new TcpClient("127.0.0.1", head.ToString().Contains(TableHost) ? TablePort : BlobPort))
                    {
                        var ok = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection established\r\n\r\n");
                        await fromClient.WriteAsync(ok, 0, ok.Length);
                        var toServer = server.GetStream();
                        await Task.WhenAny(fromClient.CopyToAsync(toServer), toServer.CopyToAsync(fromClient));
                    }
                }
            });
        }
    }

    public void Dispose()
    {
        _proxy.Stop();
        if (!_process.HasExited) _process.Kill();
        _process.Dispose();
        File.Delete(_trusted);
        Directory.Delete(_certDir, true);
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace UmbrellaPF.Tests
{
    /// <summary>
    /// The stand-in printer (stubs/printer/printer.py) on 127.0.0.1: started when nothing answers
    /// SNMP there, reused otherwise (tests of several projects may run at once), and stopped at the
    /// end only when this fixture started it.
    /// </summary>
    public sealed class PrinterFixture : IDisposable
    {
        public const string Address = "127.0.0.1";
        private readonly Process _process;

        public PrinterFixture()
        {
            if (Answers())
            {
                return;
            }

            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "stubs", "printer", "printer.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }

            if (dir == null)
            {
                throw new InvalidOperationException("stubs/printer/printer.py not found above " + AppDomain.CurrentDomain.BaseDirectory);
            }

            _process = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(dir, "stubs", "printer", "printer.py")}\" --host {Address}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            });
            for (var i = 0; i < 50 && !Answers(); i++)
            {
                Thread.Sleep(200);
            }

            // The web side comes up after SNMP; port 9100 is bound last, after the HTTPS certificate.
            for (var i = 0; i < 50; i++)
            {
                try { using (new TcpClient(Address, 9100)) break; }
                catch (SocketException) { Thread.Sleep(200); }
            }
        }

        /// <summary>Whether an SNMP v2c get of sysObjectID with community "public" is answered on 127.0.0.1:161.</summary>
        private static bool Answers()
        {
            // SEQUENCE { version 1, "public", GetRequest { id 1, 0, 0, { { 1.3.6.1.2.1.1.2.0, NULL } } } }
            var request = new byte[]
            {
                0x30, 0x26, 0x02, 0x01, 0x01, 0x04, 0x06, 0x70, 0x75, 0x62, 0x6c, 0x69, 0x63, 0xa0, 0x19, 0x02, 0x01, 0x01,
                0x02, 0x01, 0x00, 0x02, 0x01, 0x00, 0x30, 0x0e, 0x30, 0x0c, 0x06, 0x08, 0x2b, 0x06, 0x01, 0x02, 0x01, 0x01,
                0x02, 0x00, 0x05, 0x00,
            };
            using (var udp = new UdpClient(0))
            {
                udp.Client.ReceiveTimeout = 500;
                try
                {
                    udp.Send(request, request.Length, Address, 161);
                    IPEndPoint remote = null;
                    return udp.Receive(ref remote).Length > 0;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        public void Dispose()
        {
            if (_process != null && !_process.HasExited)
            {
                _process.Kill();
            }
        }
    }

    [CollectionDefinition("printer")]
    public class PrinterCollection : ICollectionFixture<PrinterFixture>
    {
    }
}

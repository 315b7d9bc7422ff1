using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Update.Device;
using Xunit;

namespace UmbrellaPF.Tests
{
    /// <summary>
    /// The firmware check against a stand-in update server on the address of the test's
    /// App.config setting UpdateServerUrl. It answers each firmware with an update when the
    /// server holds a newer version of that firmware id.
    /// </summary>
    public sealed class FirmwareCheckTests : IDisposable
    {
        private const string Prefix = "http://127.0.0.1:18473/";
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _requests = new List<string>();
        private readonly Dictionary<string, string> _latest = new Dictionary<string, string>();
        private bool _failing;

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh listener, request
        /// log and _latest. The tests in one class run one at a time, so the fixed port is never
        /// bound twice.
        /// </summary>
        public FirmwareCheckTests()
        {
            _listener.Prefixes.Add(Prefix);
            _listener.Start();
            // A background thread does not keep the test process alive if the listener is left
            // open.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener in Dispose makes GetContext throw, and either exception
                    // ends the loop.
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }
                // The list is written from this serving thread and read by the test.
                lock (_requests)
                {
                    _requests.Add(context.Request.Url.AbsolutePath + " " + body);
                }

                // A tag missing from the body gives an empty string, which matches no entry in
                // _latest.
                var firmId = Between(body, "<FIRMCATEGORY>", "</FIRMCATEGORY>");
                var version = Between(body, "<VERSION>", "</VERSION>");
                string answer;
                if (_failing)
                {
                    context.Response.StatusCode = 500;
                    answer = "down";
                }
                else if (_latest.TryGetValue(firmId, out var latest) && string.CompareOrdinal(latest, version) > 0)
                {
                    // VERSIONCHECK 0 with LATESTVERSION and PATH is an update. The PATH sits under
                    // Prefix, so the test can assert the exact URL.
                    answer = $"<RESPONSEINFO><FIRMUPDATEINFO><FIRMID>{firmId}</FIRMID><LATESTVERSION>{latest}</LATESTVERSION><VERSIONCHECK>0</VERSIONCHECK>" +
                             $"<PATH>{Prefix}files/{firmId}.djf</PATH><DLTIME>120</DLTIME></FIRMUPDATEINFO></RESPONSEINFO>";
                }
                else
                {
                    answer = $"<RESPONSEINFO><FIRMUPDATEINFO><FIRMID>{firmId}</FIRMID><VERSIONCHECK>1</VERSIONCHECK></FIRMUPDATEINFO></RESPONSEINFO>";
                }

                var bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.ContentType = "text/xml";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Returns the text between the first start tag and the next end tag, or empty if either is
        /// missing. For example, "&lt;A&gt;x&lt;/A&gt;" gives i = 0 and j = 4, so Substring(3, 1)
        /// returns "x".
        /// </summary>
        private static string Between(string text, string start, string end)
        {
            var i = text.IndexOf(start, StringComparison.Ordinal);
            var j = i < 0 ? -1 : text.IndexOf(end, i, StringComparison.Ordinal);
            return j < 0 ? string.Empty : text.Substring(i + start.Length, j - i - start.Length);
        }

        /// <summary>
        /// Two firmwares, MAIN 1.00 and SUB1 2.00, give two check requests per call.
        /// </summary>
        private static DeviceInformation Device() => new DeviceInformation("M1", "MFC-STANDIN", ModelType.Laser, "E00000001",
            CommunicationType.Network, "127.0.0.1", "pass", new List<Firmware> { new Firmware("MAIN", "1.00"), new Firmware("SUB1", "2.00") }, DeviceMaker.Brother);

        [Fact]
        public async Task ServerWithNewerFirmwareMarksItForUpdate()
        {
            _latest["MAIN"] = "1.10";
            // SUB1 matches the device's version, so only MAIN should be marked for update.
            _latest["SUB1"] = "2.00";

            var (result, device) = await new Umbrella.PF.Control.LoadFirmware.LoadFirmware().GetFirmwareInfoFromServer(Device(), null);

            Assert.Equal(CallbackResult.NeedToUpdate, result);
            var main = device.Firmwares.Single(f => f.FirmId == "MAIN").UpdateInformation;
            Assert.Equal(UpdateCheckResultType.UpdateExists, main.Result);
            Assert.Equal("1.10", main.NewVersion);
            Assert.Equal(Prefix + "files/MAIN.djf", main.URL);
            Assert.Equal(UpdateCheckResultType.UpdateDoesnotExist, device.Firmwares.Single(f => f.FirmId == "SUB1").UpdateInformation.Result);
            // one request per firmware, each naming the device and the version it has
            Assert.Equal(2, _requests.Count);
            Assert.All(_requests, r => Assert.StartsWith("/firm/check ", r));
            Assert.Contains(_requests, r => r.Contains("<FIRMCATEGORY>MAIN</FIRMCATEGORY>") && r.Contains("<VERSION>1.00</VERSION>") && r.Contains("E00000001"));
        }

        [Fact]
        public async Task UnansweringServerIsAskedAgainThenReported()
        {
            _failing = true;

            var (result, _) = await new Umbrella.PF.Control.LoadFirmware.LoadFirmware().GetFirmwareInfoFromServer(Device(), null);

            Assert.Equal(CallbackResult.ServerConnectionError, result);
            // Four requests in all show that the failing server is asked again before
            // ServerConnectionError is returned.
            Assert.Equal(4, _requests.Count);
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}

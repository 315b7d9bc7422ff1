using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Braravik.Ralvirix.RemoteDeployment;
using Newtonsoft.Json.Linq;
using UmbrellaPF.Tests;
using Xunit;

namespace RemoteDeployment.Tests
{
    /// <summary>
    /// 005's calls, as 003's Ralvirix screen makes them (query, install, uninstall of the
    /// "Braravik Cloud" shortcut), against the stand-in printer's web browser API over HTTP.
    /// </summary>
    [Collection("printer")]
    public class RalvirixDeploymentTests
    {
        /// <summary>
        /// The initialPage asserted after install is on another host, so SetBrowserSetting does not
        /// take this URL as the page.
        /// </summary>
        private const string Url = "https://login.deployment.example/Ralvirix/Login";

        private static DeviceRegistration Device(string password = "initpass") =>
            new DeviceRegistration("aWNvbg==", Url, PrinterFixture.Address, false, "admin", password);

        /// <summary>Starts each test with no shortcut on the printer.</summary>
        private static DeviceRegistration Clean()
        {
            var device = Device();
            // Deregister only when a shortcut exists, because the uninstall test shows a delete
            // with nothing to remove throws.
            if (device.CheckDeviceRegistrationStatus())
            {
                device.DeregisterShortcut();
            }
            return device;
        }

        [Fact]
        public async Task InstallRegistersTheShortcutAndAppliesTheBrowserSettings()
        {
            var device = Clean();
            Assert.False(device.CheckDeviceRegistrationStatus());

            device.RegisterShortcut();
            device.SetBrowserSetting();

            // A new DeviceRegistration reads the status from the printer rather than from anything
            // kept in the instance that installed it.
            Assert.True(Device().CheckDeviceRegistrationStatus());
            using (var client = new HttpClient())
            {
                // The same admin account and default password as Device(), used to read the
                // printer's settings directly and not through the library.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:initpass")));
                var settings = JObject.Parse(await client.GetStringAsync($"http://{PrinterFixture.Address}/rws/sop/webbrowsernx/settings"));
                Assert.Equal("https://login.printportal.example/Ralvirix/Login", (string)settings["initialPage"]);
                Assert.False((bool)settings["savePassword"]);
            }
        }

        [Fact]
        public void UninstallRemovesTheShortcutAndLaterPostsAreNoDeletes()
        {
            var device = Clean();
            device.RegisterShortcut();

            device.DeregisterShortcut();
            Assert.False(device.CheckDeviceRegistrationStatus());

            // A second uninstall fails; its delete header must not stay on the shared client.
            Assert.ThrowsAny<Exception>(() => device.DeregisterShortcut());
            // This register follows a failed delete on the same instance, so it only passes if
            // nothing from that delete is left on the request.
            device.RegisterShortcut();
            Assert.True(device.CheckDeviceRegistrationStatus());
        }

        [Fact]
        public void QueryWithAWrongPasswordFails()
        {
            var error = Assert.ThrowsAny<Exception>(() => Device("wrong").CheckDeviceRegistrationStatus());
            // Only the message is checked, so the failure must carry the HTTP reason
            // "Unauthorized".
            Assert.Contains("Unauthorized", error.Message);
        }
    }
}

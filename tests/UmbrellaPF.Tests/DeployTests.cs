using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util.Deploy;
using Umbrella.PF.BusinessLogic.Deploy;
using Xunit;

namespace UmbrellaPF.Tests
{
    /// <summary>The deploy engine (Deploy) against the stand-in printer: retrieve, apply back, refusals.</summary>
    [Collection("printer")]
    public class DeployTests
    {
        private static DeviceData Printer(string password) => new DeviceData
        {
            MachineId = "deploy-test",
            CommunicationType = CommunicationType.Network,
            Ip = PrinterFixture.Address,
            Serial = "E00000001",
            DevicePassword = password,
        };

        /// <summary>
        /// NoReboot keeps the printer up between steps, and the 100 ms wait keeps each deploy
        /// short.
        /// </summary>
        private static DeployOptions Options() => new DeployOptions { NoReboot = true, WaitMsec = 100 };

        /// <summary>
        /// The name is appended after a new GUID, so parallel or repeated runs never share an
        /// output file.
        /// </summary>
        private static string TempFile(string name) => Path.Combine(Path.GetTempPath(), "deploytests-" + Guid.NewGuid().ToString("N") + name);

        /// <summary>
        /// Retrieves into a .dpk file, then parses the one .json entry inside it.
        /// </summary>
        private static async Task<JObject> RetrieveAsync(string query)
        {
            var output = TempFile(".dpk");
            var profile = new DeviceRetrieveProfile(Printer("initpass"), new SettingFileData("query.json", Encoding.UTF8.GetBytes(query)),
                new DeviceRetrieveProfile.OutputFileInfo(DeviceRetrieveProfile.OutputFileInfo.DestinationType.FilePath, output));
            var results = await new Deploy().RetrieveAsync(null, new List<DeviceRetrieveProfile> { profile }, new ConfigurationControl(), CancellationToken.None,
                bUseNodeName: false, options: Options());
            Assert.Equal(CallbackResult.Success, results.Single().Result);
            // Single requires the package to hold exactly one .json file.
            var json = FilePackager.ExtractDpkData(File.ReadAllBytes(output)).Single(f => f.Name.EndsWith(".json")).ReadAllText();
            return JObject.Parse(json);
        }

        private static async Task<DeployResult> ApplyAsync(string password, SettingFileData file)
        {
            var results = await new Deploy().DeployAsync(null, new List<DeviceData> { Printer(password) }, password, file, new ConfigurationControl(),
                CancellationToken.None, false, null, Options());
            return results.Single();
        }

        [Fact]
        public async Task RetrievedPackage_AppliedBackChanged_ReadsBackChanged()
        {
            const string query = "{\"settings\":{\"general\":{}}}";
            // Sets a known location first, so the retrieved value does not depend on what earlier
            // runs left on the printer.
            var first = await ApplyAsync("initpass", new SettingFileData("first.json",
                Encoding.UTF8.GetBytes("{\"settings\":{\"general\":{\"location\":\"first\"}}}")));
            // The error details go into the failure message, since the result code alone rarely
            // says which step failed.
            Assert.True(first.Result == CallbackResult.Success, string.Join("; ", first.ToErrorDetails()));
            var retrieved = await RetrieveAsync(query);
            Assert.Equal("first", (string)retrieved.SelectToken("$.settings.general.location"));

            retrieved["settings"]["general"]["location"] = "changed";
            // The changed JSON is repackaged as a .dpk, so the applied file is a package rather
            // than plain JSON.
            var package = FilePackager.ArchiveToDpkData(new List<SettingFileData> { new SettingFileData("setting.json", Encoding.UTF8.GetBytes(retrieved.ToString())) });
            var applied = await ApplyAsync("initpass", new SettingFileData("changed.dpk", package));

            Assert.Equal(CallbackResult.Success, applied.Result);
            Assert.Equal("changed", (string)(await RetrieveAsync(query)).SelectToken("$.settings.general.location"));
        }

        [Fact]
        public async Task SettingFileForAnotherModel_IsRefused()
        {
            // The model named in attributes does not match the printer, so the whole file is
            // refused.
            var file = new SettingFileData("other.json",
                Encoding.UTF8.GetBytes("{\"attributes\":{\"model\":\"OTHER-MODEL\"},\"settings\":{\"general\":{\"location\":\"other\"}}}"));

            var result = await ApplyAsync("initpass", file);

            Assert.True(result.Result == CallbackResult.InvalidDeploySettingFile, string.Join("; ", result.ToErrorDetails()));
        }

        [Fact]
        public async Task WrongPassword_IsReported()
        {
            var result = await ApplyAsync("wrong", new SettingFileData("any.json", Encoding.UTF8.GetBytes("{\"settings\":{\"general\":{\"location\":\"x\"}}}")));

            Assert.True(result.Result == CallbackResult.InvalidPassword, string.Join("; ", result.ToErrorDetails()));
        }
    }
}

using System.IO;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.Common.Util.Deploy;
using Xunit;

namespace SettingCommand.Tests
{
    /// <summary>
    /// Each test runs settingcmd.exe as the program starts it. A Linux process exit status
    /// keeps only the low 8 bits, so the program's codes (70009, 80000 + result, ...) are compared
    /// that way.
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// These are full result codes. Each check goes through Status because the exit code seen
        /// here keeps only its low byte.
        /// </summary>
        static readonly int InvalidArgs = AppLayerResult.InvalidArgs.ToExitCode();
        static readonly int EulaAgreeRequired = AppLayerResult.NoEulaAgreement.ToExitCode();

        /// <summary>
        /// For example, 70009 &amp; 0xFF is 121. Two codes that differ by a multiple of 256 end up
        /// with the same status and cannot be told apart.
        /// </summary>
        static int Status(int code) => code & 0xFF;

        [Fact]
        public void NoVerbIsInvalidArgs_VersionIsSuccess()
        {
            using (var runner = new CommandRunner())
            {
                // A run with no verb at all.
                Assert.Equal(Status(InvalidArgs), runner.Run().ExitCode);
                Assert.Equal(0, runner.Run("--version").ExitCode);
            }
        }

        [Fact]
        public void EulaGateStopsVerbsUntilAgreed()
        {
            using (var runner = new CommandRunner())
            {
                // The schema files don't exist, so this exit code shows the EULA check runs before
                // any file is read.
                var (code, output) = runner.Run("mergeschema", "--mainschema", "a.json", "--subschema", "b.json", "-o", "c.json");
                Assert.Equal(Status(EulaAgreeRequired), code);
                Assert.Contains("you must agree to EULA", output);

                Assert.Equal(0, runner.Run("eula", "--agree").ExitCode);
                // After agreeing, only "not the EULA code" is asserted, since the missing files
                // may still fail the verb with another code.
                Assert.NotEqual(Status(EulaAgreeRequired), runner.Run("mergeschema", "--mainschema", "a.json", "--subschema", "b.json", "-o", "c.json").ExitCode);
            }
        }

        /// <summary>
        /// Every "@" in revisionKey becomes the revision. The item goes beside "attributes": with 5
        /// it gives
        /// {"properties":{"attributes":{"properties":{"schema_revision":{"default":5}}},"a":{...}}}.
        /// </summary>
        static string Schema(string revisionKey, int revision, string item) =>
            "{\"properties\":{\"attributes\":{\"properties\":{" + revisionKey.Replace("@", revision.ToString()) + "}}," + item + "}}";

        [Fact]
        public void MergeSchemaMergesSubSchemasUpToTheMainRevision()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                string main = runner.Write("main.json", Schema("\"schema_revision\":{\"default\":@}", 5, "\"a\":{\"type\":\"string\"}"));
                string subKey = "\"sub_schema_infomation\":{\"items\":[{\"properties\":{\"minimum_revision\":{\"default\":@}}}]}";
                string merged = runner.Write("sub5.json", Schema(subKey, 5, "\"b\":{\"type\":\"integer\"}"));
                // Minimum revision 6 is above the main revision 5, so it is left out. Sub5 equals
                // 5 and is merged, so the bound is inclusive.
                string skipped = runner.Write("sub6.json", Schema(subKey, 6, "\"c\":{\"type\":\"integer\"}"));
                string output = Path.Combine(runner.Home, "out", "merged.json");

                var (code, text) = runner.Run("mergeschema", "--mainschema", main, "--subschema", merged + "," + skipped, "-o", output);

                Assert.True(code == 0, text);
                string result = File.ReadAllText(output);
                Assert.Contains("\"b\"", result);
                Assert.DoesNotContain("\"c\"", result);
                // The merged output keeps the sub-schema's items but not its minimum_revision
                // marker.
                Assert.DoesNotContain("minimum_revision", result);
            }
        }

        [Fact]
        public void MergeSchemaOptionRules()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                string main = runner.Write("main.json", "{}");
                string text = runner.Write("sub.txt", "{}");

                // --mainschema is missing.
                Assert.Equal(Status(InvalidArgs), runner.Run("mergeschema", "--subschema", main, "-o", "x.json").ExitCode);
                // The sub-schema name does not end in .json.
                Assert.Equal(Status(InvalidArgs), runner.Run("mergeschema", "--mainschema", main, "--subschema", text, "-o", "x.json").ExitCode);
                // A main schema path that does not exist only has to fail, not with InvalidArgs.
                Assert.NotEqual(0, runner.Run("mergeschema", "--mainschema", Path.Combine(runner.Home, "missing.json"), "--subschema", main, "-o", "x.json").ExitCode);
            }
        }

        [Fact]
        public void PackThenUnpackGivesTheFilesBack_WithAndWithoutPassword()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                string setting = runner.Write("setting.json", "{\"revision\":1}");

                // No password gives a .dpk and a password gives a .edpk. Each pass unpacks into
                // its own folder ("outdpk", "outedpk"), so results can't mix.
                foreach (var (password, extension) in new[] { ((string)null, ".dpk"), ("secret12", ".edpk") })
                {
                    string package = Path.Combine(runner.Home, "package" + extension);
                    string dir = Path.Combine(runner.Home, "out" + extension.TrimStart('.'));
                    var pack = password == null
                        ? runner.Run("pack", "-o", package, "--packfiles", setting)
                        : runner.Run("pack", "-o", package, "--packfiles", setting, "--password", password);
                    Assert.True(pack.ExitCode == 0, pack.Output);
                    Assert.True(File.Exists(package), pack.Output);

                    var unpack = password == null
                        ? runner.Run("unpack", "--file", package, "--unpackdir", dir)
                        : runner.Run("unpack", "--file", package, "--unpackdir", dir, "--password", password);
                    Assert.True(unpack.ExitCode == 0, unpack.Output);
                    Assert.Equal("{\"revision\":1}", File.ReadAllText(Path.Combine(dir, "setting.json")));
                }

                // This reuses the .edpk left by the second pass of the loop.
                Assert.NotEqual(0, runner.Run("unpack", "--file", Path.Combine(runner.Home, "package.edpk"), "--unpackdir", Path.Combine(runner.Home, "bad"), "--password", "wrong").ExitCode);
            }
        }

        [Fact]
        public void ShortModelNameIsInvalidArgs()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                // A two-letter model name is refused by the model-name check before any device is
                // contacted.
                var (code, output) = runner.Run("retrieve", "--model", "ab", "-o", "x.json");
                Assert.Equal(Status(InvalidArgs), code);
                Assert.Contains("do not match", output);
            }
        }

        [Fact]
        public void OptionValueTakenByTheNextOptionIsInvalidArgs()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                string file = runner.Write("data.prn", "x");
                // "--file" right after "--password" is not taken as the password's value.
                var (code, output) = runner.Run("send", "--ip", "127.0.0.1", "--password", "--file", file);
                Assert.Equal(Status(InvalidArgs), code);
                Assert.Contains("--password option specified but value is missing", output);
            }
        }

        [Fact]
        public void DeviceThatDoesNotAnswerIsPrinterNotFound_AndTheLogHidesThePassword()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                string file = runner.Write("data.prn", "x");
                string log = Path.Combine(runner.Home, "logs", "run.log");

                var (code, output) = runner.Run("send", "--ip", "127.0.0.2", "--password", "devsecret1", "--file", file, "--log", log);

                Assert.Equal(Status(CallbackResult.PrinterNotFound.ToExitCode()), code);
                string text = File.ReadAllText(log);
                // The command line is logged with the password value replaced by four asterisks.
                Assert.Contains("send --ip 127.0.0.2 --password ****", text);
                Assert.DoesNotContain("devsecret1", text);
            }
        }

        [Fact]
        public void ReadSendsThePjlRequestAndPrintsTheAnswer()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                runner.StartPrinter();
                string request = runner.Write("info.pjl", "\u001b%-12345X@PJL INFO ID\r\n\u001b%-12345X");

                var (code, output) = runner.Run("read", "--ip", "127.0.0.1", "--file", request);

                Assert.True(code == 0, output);
                // "@PJL INFO ID" as the hex the command prints.
                Assert.Contains("40 50 4A 4C 20 49 4E 46 4F 20 49 44", output);
                // Not RESULT_SUCCESS, another name of the same value.
                Assert.Contains("Result: Success", output);
            }
        }

        [Fact]
        public void RetrieveThenApplyOnTheStandInPrinter()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                runner.StartPrinter();
                string package = Path.Combine(runner.Home, "device.dpk");

                // The package retrieved here is applied back to the same device, so apply gets a
                // file for its own model.
                var retrieve = runner.Run("retrieve", "--ip", "127.0.0.1", "--password", "initpass", "-o", package);
                Assert.True(retrieve.ExitCode == 0, retrieve.Output);
                Assert.True(File.Exists(package), retrieve.Output);

                var apply = runner.Run("apply", "--ip", "127.0.0.1", "--password", "initpass", "--file", package);
                Assert.True(apply.ExitCode == 0, apply.Output);
            }
        }

        [Fact]
        public void SetPasswordSetsTheInitialPasswordOfTheDevice()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                runner.StartPrinter();

                // Letters, numbers and symbols are required; %, \, +, " and spaces are refused.
                Assert.Equal(Status(AppLayerResult.DetectedWeakPassword.ToExitCode()), runner.Run("setpassword", "--ip", "127.0.0.1", "--newpassword", "Newpass123").ExitCode);
                var prohibited = runner.Run("setpassword", "--ip", "127.0.0.1", "--newpassword", "New pass1!");
                Assert.Equal(Status(AppLayerResult.DetectedDeprecatedPassword.ToExitCode()), prohibited.ExitCode);
                Assert.Contains("cannot use", prohibited.Output);

                // The password is checked before sending: no symbol gives the weak-password code,
                // and a space gives the deprecated one. Passing the retrieve with the new password
                // proves the device took it.
                var set = runner.Run("setpassword", "--ip", "127.0.0.1", "--newpassword", "Newpass12!");
                Assert.True(set.ExitCode == 0, set.Output);

                var retrieve = runner.Run("retrieve", "--ip", "127.0.0.1", "--password", "Newpass12!", "-o", Path.Combine(runner.Home, "device.dpk"));
                Assert.True(retrieve.ExitCode == 0, retrieve.Output);
            }
        }

        [Fact]
        public void CreateCsrSavesTheDevicesRequestBesideTheFile()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                runner.StartPrinter();
                string request = runner.Write("csr.json", "{\"common_name\":\"printer1\"}");

                var (code, output) = runner.Run("createcsr", "--ip", "127.0.0.1", "--password", "initpass", "--file", request);

                Assert.True(code == 0, output);
                // The file is named from the printer's serial and saved in the home folder, where
                // csr.json was written.
                Assert.StartsWith("-----BEGIN CERTIFICATE REQUEST-----", File.ReadAllText(Path.Combine(runner.Home, "csr_E00000001.pem")));
            }
        }

        [Fact]
        public void CuiLockLocks_AndUnlockNeedsTheLockPassword()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                runner.StartPrinter();

                var locked = runner.Run("cuilock", "--ip", "127.0.0.1", "--password", "initpass", "--cuilockpassword", "lockpass1");
                Assert.True(locked.ExitCode == 0, locked.Output);

                // The login password is right and only the lock password differs, so the failure
                // is the lock's own code.
                var unlock = runner.Run("cuiunlock", "--ip", "127.0.0.1", "--password", "initpass", "--cuilockpassword", "wrongpass1");
                Assert.Equal(Status(CallbackResult.WriteLockFailure.ToExitCode()), unlock.ExitCode);
            }
        }

        [Fact]
        public void ListFilterListsTheFilterSentToTheDevice()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                runner.StartPrinter();
                // The header's length=5 matches the five bytes between begin_data{ and }end_data.
                string filter = runner.Write("nocolor.pjlf", "begin_header{data=PJL,ver=1,name=\"nocolor\",command=write,length=5}end_header\r\nbegin_data{ABCDE}end_data");
                var send = runner.Run("send", "--ip", "127.0.0.1", "--password", "initpass", "--file", filter);
                Assert.True(send.ExitCode == 0, send.Output);

                var (code, output) = runner.Run("listfilter", "--ip", "127.0.0.1");

                Assert.True(code == 0, output);
                // \r is removed so the match works with either line ending. An entry with an empty
                // name and command=read is listed before "nocolor".
                Assert.Contains("PJL filter: data=PJL,name=\"\",command=read,status=0x00000000\nnocolor", output.Replace("\r", ""));
                Assert.Contains("PCL filter:", output);

                string profile = runner.Write("devices.csv", "IP Address\n127.0.0.1\n");
                string result = Path.Combine(runner.Home, "result.csv");
                // With --profile, each device gets a row in the result CSV. The listing is quoted
                // there because it has commas and line breaks.
                var multi = runner.Run("listfilter", "--profile", profile, "--result", result);
                Assert.True(multi.ExitCode == 0, multi.Output);
                Assert.Matches("127.0.0.1,Success,\"PJL filter: [^\n]*nocolor", File.ReadAllText(result));
            }
        }

        [Fact]
        public void ConfirmUpReportsTheRegistrationBeforeAndAfterApplyUp()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                runner.StartPrinter();
                string devices = runner.Write("devices.csv", "IP Address,Password\n127.0.0.1,initpass\n");
                string result = Path.Combine(runner.Home, "result.csv");
                string registration = runner.Write("registration.json", "{\"tenant\":\"t1\"}");
                // Both files use the same password: the pack verb zips the JSON before encrypting,
                // and EncryptFileAsync encrypts the raw JSON. .Result blocks until it finishes.
                string zipped = Path.Combine(runner.Home, "zipped.edpk"), plain = Path.Combine(runner.Home, "plain.edpk");
                Assert.Equal(0, runner.Run("pack", "-o", zipped, "--packfiles", registration, "--password", "pkgpass1").ExitCode);
                Assert.True(FilePackager.EncryptFileAsync(new FileInfo(registration), new FileInfo(plain), new FilePackager.EncryptInfo { Password = "pkgpass1" }).Result);
                string Confirm()
                {
                    runner.Run("confirmup", "--profile", devices, "--result", result);
                    return File.ReadAllText(result);
                }
                void ApplyUp(string package) => runner.Run("applyup", "--profile", runner.Write("apply.csv", "IP Address,Password,File Path,Package Password\n127.0.0.1,initpass," + package + ",pkgpass1\n"), "--result", result);

                // Before any applyup the device reports unregistered. The space before the closing
                // quote is part of the expected text.
                Assert.Contains("127.0.0.1,initpass,Error,\"Unregistered \"", Confirm());
                // The stand-in refuses content that is not a JSON object (here the zip of a package).
                ApplyUp(zipped);
                Assert.Contains("127.0.0.1,initpass,Error,\"Unregistered - Registration failed. \"", Confirm());
                ApplyUp(plain);
                Assert.Contains("127.0.0.1,initpass,Success,Success", Confirm());
            }
        }

        [Fact]
        public void ApplyOfAFileForAnotherModelPrintsTheResultsOwnName()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                runner.StartPrinter();
                // The model "Other" is not the printer's model, so apply refuses the file.
                string setting = runner.Write("Setting.json", "{\"attributes\":{\"software_id\":\"pns_firmware\",\"model\":\"Other\"},\"settings\":{}}");
                string package = Path.Combine(runner.Home, "other.dpk");
                Assert.Equal(0, runner.Run("pack", "-o", package, "--packfiles", setting).ExitCode);

                var (code, output) = runner.Run("apply", "--ip", "127.0.0.1", "--password", "initpass", "--file", package);

                // Assert.True with the output as message shows the command's text when the code
                // differs.
                Assert.True(code == Status(CallbackResult.InvalidDeploySettingFile.ToExitCode()), output);
                // Not InvalidSettingFile, another name of the same value.
                Assert.Contains("Result: InvalidDeploySettingFile", output);
            }
        }

        [Fact]
        public void MlistActiveFuncReportsEachProfileDevice()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                runner.StartPrinter();
                runner.StartActivationServer();
                // The serial is the printer's own, the one the CSR test expects in its file name.
                string profile = runner.Write("devices.csv", "IP Address,Serial Number\n127.0.0.1,E00000001\n");
                string result = Path.Combine(runner.Home, "result.csv");

                var (code, output) = runner.Run("mlistactivefunc", "--profile", profile, "--result", result);

                Assert.True(code == 0, output);
                Assert.Contains("127.0.0.1,E00000001,Success", File.ReadAllText(result));
            }
        }

        [Fact]
        public void ActivateWithACodeTheServerRefusesIsALicenseError()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                runner.StartPrinter();
                runner.StartActivationServer();
                string network = runner.Write("network.ini", "[DeviceTarget]\ntarget_range.usb=no\ntarget_range.network.broadcast=no\ntarget_range.network.unicast=yes\ntarget_range.network.unicast.address=127.0.0.1\n");
                string results = Path.Combine(runner.Home, "activate");

                var (code, output) = runner.Run("activate", "--ip", "127.0.0.1", "--password", "initpass", "--licensecode", "11111111112222222222",
                    "--activateresult", results, "--networksettingpath", network);

                Assert.Equal(Status(CallbackResult.LsLicenseError.ToExitCode()), code);
                // The result CSV is looked for at any depth under the result folder. [0] throws if
                // the command wrote none.
                Assert.Contains("Supported,,License error", File.ReadAllText(Directory.GetFiles(results, "activate_result.csv", SearchOption.AllDirectories)[0]));
            }
        }

        [Fact]
        public void ConvertSettingWithAWrongPackagePasswordFails()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                string setting = runner.Write("setting.json", "{\"revision\":1}");
                string package = Path.Combine(runner.Home, "package.edpk");
                Assert.Equal(0, runner.Run("pack", "-o", package, "--packfiles", setting, "--password", "secret12").ExitCode);

                // A wrong package password gives DeployKeyFileDataMismatch, not a generic failure.
                int code = runner.Run("convertsetting", "--source", package, "--password", "wrongpass", "--destination", Path.Combine(runner.Home, "out.edpk"), "--revision", "2").ExitCode;

                Assert.Equal(Status(CallbackResult.DeployKeyFileDataMismatch.ToExitCode()), code);
            }
        }

        [Fact]
        public void ConvertSettingOfAPackageWithoutJsonFails()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                // The packer takes a name holding ".json"; the converter wants one ending in it.
                string setting = runner.Write("setting.json.txt", "{\"revision\":1}");
                string package = Path.Combine(runner.Home, "package.dpk");
                Assert.Equal(0, runner.Run("pack", "-o", package, "--packfiles", setting).ExitCode);

                int code = runner.Run("convertsetting", "--source", package, "--destination", Path.Combine(runner.Home, "out.dpk"), "--revision", "2").ExitCode;

                Assert.Equal(Status(AppLayerResult.FailedToConvertSetting.ToExitCode()), code);
            }
        }

        [Fact]
        public void GetOAuthTokenThatFailsExitsWithAnError()
        {
            using (var runner = new CommandRunner())
            {
                runner.AgreeEula();
                // Mono has no WPF, so the sign-in throws before any browser opens.
                Assert.NotEqual(0, runner.Run("getoauthtoken", "--provider", "Outlook").ExitCode);
            }
        }
    }
}

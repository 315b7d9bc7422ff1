/*
 * Tests ConvertSetting on a revision-1 settings file read from Data. A conversion to revision 4
 * must return 0, stamp the new schema_revision, validate against the rev4 schema in config and
 * show each step's changes, while a stop at revision 2 checks group page limits. Refused
 * conversions must return -1 with null text.
 */
using System.IO;
using System.Threading.Tasks;
using ConvertSettingLib;
using Newtonsoft.Json.Linq;
using NJsonSchema;
using Xunit;

namespace ConvertSettingLib.Tests
{
    public class SettingVersionConverterTests
    {
        /// <summary>
        /// Read from disk on each use, so a test that edits its parsed copy leaves the other tests
        /// untouched.
        /// </summary>
        private static string Rev1Setting => File.ReadAllText(Path.Combine("Data", "setting_rev1.json"));

        [Fact]
        public async Task Revision1FileConvertsToRevision4AndIsValidAgainstItsSchema()
        {
            var (result, converted) = SettingVersionConverter.ConvertSetting(Rev1Setting, 4);

            // 0 marks success; the refusing tests below expect -1 together with null text.
            Assert.Equal(0, result);
            var json = JObject.Parse(converted);
            Assert.Equal(4, (int)json["attributes"]["schema_revision"]);
            var schema = await JsonSchema.FromJsonAsync(File.ReadAllText(Path.Combine("config", "setting_schema_rev4.json")));
            // An empty error list from Validate means the converted document meets the revision-4
            // schema.
            Assert.Empty(schema.Validate(json));

            // Rev1 -> Rev2: the fax preview moves, the screens go, the solution entries are keyed by
            // trigger, and flat restriction flags become nested.
            var settings = json["settings"];
            Assert.True((bool)settings.SelectToken("fax.fax.setup_receive.fax_preview_enabled"));
            Assert.Null(settings.SelectToken("display.general_setup"));
            // After keying by trigger, the entry holds login, menu and option nodes instead of a
            // flat list.
            var entry = settings.SelectToken("administrator.solutions.solutions_application_entry");
            Assert.Equal("LOGIN1", (string)entry["login"]["application_id"]);
            Assert.Equal(1, (int)entry["menu"][0]["menu_id"]);
            Assert.Equal(1, (int)entry["option"][0]["option_id"]);
            var lockSettings = settings.SelectToken("administrator.restriction_management.secure_function_lock");
            // The public setting's print limit of 100 now sits under page_limits.print.
            Assert.Equal(100, (int)lockSettings.SelectToken("public_setting.restricted_functions.page_limits.print.max_pages"));
            Assert.True((bool)lockSettings.SelectToken("public_setting.restricted_functions.scan.local.usb_enabled"));
            // Once nested, the old flat scan_enabled flag must be gone.
            Assert.Null(lockSettings.SelectToken("public_setting.restricted_functions.scan_enabled"));
            Assert.False((bool)lockSettings.SelectToken("group_setting[0].restricted_functions.fax.send_enabled"));
            // Rev2 -> Rev3: copy macro ids become numbers. Rev3 -> Rev4: ink-model tray priorities go,
            // and the emptied tray with them.
            Assert.Equal(JTokenType.Integer, settings.SelectToken("printer.carbon_copy.carbon_macro[0].copy_macro_id").Type);
            // The tray node is removed entirely rather than left empty.
            Assert.Null(settings.SelectToken("printer.tray"));
        }

        [Fact]
        public void GroupPageLimitsTakeThePublicSettingsKey()
        {
            // Target 2 stops after the first step, so the group's limit is seen before later steps
            // run.
            var (_, converted) = SettingVersionConverter.ConvertSetting(Rev1Setting, 2);

            var group = JObject.Parse(converted).SelectToken("settings.administrator.restriction_management.secure_function_lock.group_setting[0]");
            // 50, not the public setting's 100, shows that the group keeps its own value under the
            // public setting's key path.
            Assert.Equal(50, (int)group.SelectToken("restricted_functions.page_limits.print.max_pages"));
        }

        [Theory]
        [InlineData(4, 3)] // downgrade
        [InlineData(1, 1)] // same revision
        [InlineData(1, 5)] // past the latest revision
        public void ConversionIsRefusedUnlessItRaisesTheRevisionWithinTheLatest(int sourceRevision, int targetRevision)
        {
            var source = JObject.Parse(Rev1Setting);
            // One file stands for every source revision by overwriting this field. The cases are 4
            // to 3 (lowering), 1 to 1 (not raising) and 1 to 5 (past the latest).
            source["attributes"]["schema_revision"] = sourceRevision;

            var (result, converted) = SettingVersionConverter.ConvertSetting(source.ToString(), targetRevision);

            Assert.Equal(-1, result);
            Assert.Null(converted);
        }

        [Fact]
        public void ResultThatFailsTheTargetSchemaIsRefused()
        {
            // A macro id that is no number stays a string, which the revision-3 schema rejects.
            var source = JObject.Parse(Rev1Setting);
            source.SelectToken("settings.printer.carbon_copy.carbon_macro[0]")["copy_macro_id"] = "x";

            // Target 3 makes the revision-3 schema check the one that rejects the string id.
            var (result, converted) = SettingVersionConverter.ConvertSetting(source.ToString(), 3);

            Assert.Equal(-1, result);
            Assert.Null(converted);
        }
    }
}

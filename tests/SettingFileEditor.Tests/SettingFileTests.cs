using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using SettingFileEditor.Models;
using Xunit;

namespace SettingFileEditor.Tests
{
    /// <summary>
    /// The editor's jobs beneath its views: a setting file saved with the unchecked settings left
    /// out and a dynamic keyword put in, as an encrypted package, then opened again; and a
    /// dynamic-keyword CSV read back into the array it describes.
    /// </summary>
    public class SettingFileTests : IDisposable
    {
        /// <summary>
        /// ip_address is the setting left out, node_name gets the keyword, and location is checked
        /// to show the other settings stay as they were.
        /// </summary>
        private const string Json = @"{ ""attributes"": { ""schema_revision"": 4, ""software_id"": ""x"" },
  ""settings"": { ""general"": { ""node_name"": ""BRN1"", ""location"": ""hall"" },
                  ""network"": { ""wired_network"": { ""tcp_ip"": { ""ip_address"": ""10.0.0.5"" } } } } }";

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own random folder, and
        /// Dispose removes it.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public SettingFileTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void EdpkIsSavedTrimmedWithKeywordAndOpensOnlyWithItsPassword()
        {
            var path = Path.Combine(_folder, "setting.edpk");
            var maker = new SettingFileMaker(null);

            // The first list holds the paths of unchecked settings to leave out. The second puts
            // "#NODE#" in place of node_name.
            var saved = maker.MakeTrimmedFile(Json, "secret", path,
                new List<string> { "$.settings.network.wired_network.tcp_ip.ip_address" },
                new List<NodeValueInformation> { new NodeValueInformation("#NODE#", "$.settings.general.node_name", ChildProperty.PropertyType.TypeString) },
                new List<NodeValueInformation>(), false, new List<JArray>());

            Assert.True(saved);
            // The maker keeps the password it saved with.
            Assert.Equal("secret", maker.EdpkPassword);
            var json = JObject.Parse(new DpkFileManager(path, "secret").SettingJson);
            Assert.Equal("#NODE#", (string)json.SelectToken("$.settings.general.node_name"));
            Assert.Equal("hall", (string)json.SelectToken("$.settings.general.location"));
            Assert.Null(json.SelectToken("$.settings.network.wired_network.tcp_ip.ip_address"));
            // A wrong password must throw InvalidDataException specifically, not open with bad
            // content.
            Assert.Throws<InvalidDataException>(() => new DpkFileManager(path, "wrong"));
        }

        [Fact]
        public void PackageDataWithNoPasswordOpensUnencrypted()
        {
            var data = new DpkFileManager { SettingJson = Json }.GetArchivedData(null);

            // The data was packed with a null password and is opened with an empty one; the test
            // expects both to mean unencrypted.
            var json = JObject.Parse(new DpkFileManager(data, "").SettingJson);

            Assert.Equal("hall", (string)json.SelectToken("$.settings.general.location"));
        }

        [Fact]
        public void KeywordCsvFillsTheArrayTypedBySchema()
        {
            var schema = JObject.Parse(@"{ ""properties"": { ""settings"": { ""properties"": { ""list"": { ""type"": ""array"",
                ""items"": { ""type"": ""object"", ""properties"": { ""id"": { ""type"": ""integer"" }, ""name"": { ""type"": ""string"" } } } } } } } }");
            var csv = Path.Combine(_folder, "list.csv");
            // The layout is a free-text first line, then the array path with its entry limit in
            // brackets, the item-relative paths, a header and one line per entry.
            File.WriteAllText(csv, "Up to 2 entries can be set.\n$.settings.list[2]:\n@.id,@.name\nid,name\n1,#FIRST#\n2,second\n");

            var manager = new MapplyCsvManager();
            manager.ReadMapplyCsv(csv, "", schema, @"{ ""settings"": { ""list"": [] } }");

            // The "[2]" limit is removed from the path.
            Assert.Equal("$.settings.list", manager.ArrayPrePath);
            // JToken.Path gives the path without "$.".
            Assert.Equal("settings.list", manager.MapplyCsvArray.Path);
            Assert.Equal(2, manager.MapplyCsvArray.Count);
            // The CSV text "1" becomes an integer because the schema types id that way. "#FIRST#"
            // stays as it was written.
            Assert.Equal(JTokenType.Integer, manager.MapplyCsvArray[0]["id"].Type);
            Assert.Equal("#FIRST#", (string)manager.MapplyCsvArray[0]["name"]);
        }
    }
}

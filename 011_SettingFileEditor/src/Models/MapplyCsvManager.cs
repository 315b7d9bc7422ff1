using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using SettingFileEditor.Properties;
using Umbrella.Common.Util;

namespace SettingFileEditor.Models
{
    /// <summary>
    /// Reads a dynamic-keyword CSV as JsonSettingItem writes it (a note row, the array's path
    /// "$.a.b[n]:", the "@."-relative column paths, their short names, then one row per element)
    /// into the array it describes, typed by the schema and placed at its path.
    /// </summary>
    public class MapplyCsvManager
    {
        /// <summary>
        /// The array the last read built. ReadMapplyCsv puts it into a parse of the latest JSON, so
        /// it has a parent and its Path names the place it belongs.
        /// </summary>
        public JArray MapplyCsvArray { get; private set; }

        /// <summary>
        /// The JSON path of the array ("$.a.b").
        /// </summary>
        public string ArrayPrePath { get; private set; }

        /// <summary>
        /// Throws InvalidDataException when the CSV has fewer than four rows, an empty path row, or
        /// a path that does not select an array in the latest JSON. With no schema every value
        /// stays a string.
        /// </summary>
        public void ReadMapplyCsv(string filePath, string zipPassword, JObject schemaJsonTree, string latestJsonText)
        {
            var rows = CsvUtil.CsvTextToList(ReadText(filePath, zipPassword));
            if (rows.Count < 4 || rows[1].Length == 0)
            {
                throw new InvalidDataException(Resources.Common_DeviceResult_Error_InvalidFile);
            }

            // Drops the trailing colon and the element index: "$.a.b[3]:" becomes "$.a.b".
            ArrayPrePath = Regex.Replace(rows[1][0].Trim().TrimEnd(':'), @"\[\d*\]$", string.Empty);
            var json = JsonUtil.ParseToJObjectWoTimeZoneConversion(latestJsonText);
            var target = json.SelectToken(ArrayPrePath) as JArray ?? throw new InvalidDataException(Resources.Common_DeviceResult_Error_InvalidFile);

            var columns = rows[2];
            // The schema of one element: "$.a.b" gives "$.properties.a.properties.b.items".
            var itemsSchema = schemaJsonTree?.SelectToken("$.properties." + Regex.Replace(ArrayPrePath.Substring(2), @"\[\d+\]", ".items").Replace(".", ".properties.") + ".items");
            var array = new JArray();
            // Rows 0 to 3 are the header. Rows whose cells are all empty, such as a trailing blank
            // line, add no element.
            foreach (var row in rows.Skip(4).Where(r => r.Any(cell => !string.IsNullOrEmpty(cell))))
            {
                // Elements without object properties are plain values, taken from the first cell
                // only.
                if (itemsSchema?["properties"] == null)
                {
                    array.Add(Typed(row[0], itemsSchema));
                    continue;
                }

                var element = new JObject();
                for (var i = 0; i < columns.Length && i < row.Length; i++)
                {
                    // An empty cell leaves its key out instead of writing an empty string.
                    if (!string.IsNullOrEmpty(row[i]))
                    {
                        // Substring(2) drops the "@." of the column path.
                        Put(element, itemsSchema, columns[i].Substring(2), row[i]);
                    }
                }
                array.Add(element);
            }

            target.Replace(array);
            MapplyCsvArray = array;
        }

        private static string ReadText(string filePath, string zipPassword)
        {
            // Any other file is read as text, with its encoding taken from a byte order mark when
            // there is one.
            if (!filePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                return File.ReadAllText(filePath);
            }

            using (var zip = ZipFile.Read(filePath))
            using (var stream = new MemoryStream())
            {
                // Only the first file entry is read. A zip with no file entry throws.
                var entry = zip.Entries.First(e => !e.IsDirectory);
                entry.ExtractWithPassword(stream, zipPassword);
                // The byte order mark is removed so the first cell does not begin with it.
                return Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF');
            }
        }

        /// <summary>
        /// Puts one cell at its relative path ("a.b[1].c") below the element, making the objects
        /// and arrays on the way.
        /// </summary>
        private static void Put(JObject element, JToken schema, string relativePath, string cell)
        {
            JToken node = element;
            var parts = relativePath.Split('.');
            for (var p = 0; p < parts.Length; p++)
            {
                // "b[1]" gives name "b" and index 1, and "c" gives name "c". The lazy name leaves
                // the index to the second group.
                var match = Regex.Match(parts[p], @"^(.+?)(?:\[(\d+)\])?$");
                var name = match.Groups[1].Value;
                schema = schema?["properties"]?[name];
                var last = p == parts.Length - 1;
                if (!match.Groups[2].Success)
                {
                    // An existing node is kept, so columns sharing a prefix fill one object, and a
                    // value already there is not overwritten.
                    node = node[name] ?? (node[name] = last ? Typed(cell, schema) : new JObject());
                    continue;
                }

                // If an earlier column made this name into something other than an array, this
                // cast throws.
                var array = (JArray)(node[name] ?? (node[name] = new JArray()));
                var index = int.Parse(match.Groups[2].Value);
                schema = schema?["items"];
                // Missing elements up to the index are filled: null for plain values, empty
                // objects otherwise. So "b[2]" may come before "b[0]".
                while (array.Count <= index)
                {
                    array.Add(schema?["properties"] == null ? (JToken)JValue.CreateNull() : new JObject());
                }
                if (last)
                {
                    // A path ending in an index sets a plain value, as "tags[1]" = "x".
                    array[index] = Typed(cell, schema);
                }
                node = array[index];
            }
        }

        private static JToken Typed(string cell, JToken schema)
        {
            // For a type list such as ["integer", "null"] the first entry counts.
            var type = schema?["type"] is JArray types ? types.First?.ToString() : schema?["type"]?.ToString();
            if (type == "integer" && long.TryParse(cell, out var number))
            {
                return number;
            }
            if (type == "boolean" && bool.TryParse(cell, out var flag))
            {
                return flag;
            }
            // A cell that does not parse as its type stays a string.
            return cell;
        }
    }
}

/*
 * Models the userdata JSON for templates, databases, fonts and images, and splits it into chunks
 * that each fit a byte budget. SplitJsonByBufferSize walks the four lists in that order and opens
 * a new chunk whenever the next item would push the running size past the limit. That running size
 * is passed by ref and shared across all four lists. GetJsonString pulls JSON text out of a
 * package file or reads plain bytes as UTF-8, and ContainsUserdata checks for a top-level userdata
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Umbrella.Common.Util.Deploy;

namespace Umbrella.Common.Data.Deploy
{
    #region LMUSERDATA
    public class LmUserDataWrapper
    {
        [JsonProperty("userdata")] public LmUserData LmUserData { set; get; }

        /// <summary>
        /// Returns true only when the text parses as JSON and its root is an object with a userdata
        /// property; text that fails to parse returns false instead of throwing.
        /// </summary>
        public static bool ContainsUserdata(string jsonString)
        {
            try
            {
                using var document = JsonDocument.Parse(jsonString);
                var root = document.RootElement;
                if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("userdata", out _))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

            return false;
        }

        public static List<LmUserDataWrapper> SplitJsonByBufferSize(LmUserDataWrapper input, int acceptableBufferSize)
        {
            var result = new List<LmUserDataWrapper>();
            // This first chunk copies the input's two size fields. It is added to the result last,
            // after any chunks opened by AddItems, and only if it received items.
            var sampleOutput = CreateEmptyUserData(input);

            // The count is shared by all four lists: with a limit of 100, a 60-byte template and a
            // 50-byte font end up in separate chunks, because 60 + 50 = 110.
            var currentSize = 0;

            // Null or empty lists are skipped.
            if (input.LmUserData.Template is { Count: > 0 })
            {
                AddItems(input.LmUserData.Template, sampleOutput.LmUserData.Template, ref currentSize, acceptableBufferSize, result);
            }

            if (input.LmUserData.Database is { Count: > 0 })
            {
                // Continues in the most recently opened chunk, which is the one currentSize now
                // measures, or in the first chunk if no other chunk has been opened yet.
                AddItems(input.LmUserData.Database, (result.LastOrDefault() ?? sampleOutput).LmUserData.Database, ref currentSize, acceptableBufferSize, result);
            }

            if (input.LmUserData.Font is { Count: > 0 })
            {
                AddItems(input.LmUserData.Font, (result.LastOrDefault() ?? sampleOutput).LmUserData.Font, ref currentSize, acceptableBufferSize, result);
            }

            if (input.LmUserData.Image is { Count: > 0 })
            {
                AddItems(input.LmUserData.Image, (result.LastOrDefault() ?? sampleOutput).LmUserData.Image, ref currentSize, acceptableBufferSize, result);
            }

            // Add remaining in our sample class
            if (sampleOutput.LmUserData.Template.Count > 0 || sampleOutput.LmUserData.Database.Count > 0 ||
                sampleOutput.LmUserData.Font.Count > 0 || sampleOutput.LmUserData.Image.Count > 0)
            {
                result.Add(sampleOutput);
            }

            return result;
        }

        /// <summary>
        /// Target is passed by value, so the switch to a new chunk is local to this call. The caller
        /// passes the list of the chunk that currentSize belongs to for each list type.
        /// </summary>
        private static void AddItems<T>(List<T> source, List<T> target, ref int currentSize, int bufferSizeLimit,
            List<LmUserDataWrapper> result)
        {
            foreach (var item in source)
            {
                var itemSize = GetItemSize(item);
                // A single item larger than the limit can never fit, so the whole split fails.
                if (itemSize > bufferSizeLimit)
                    throw new Exception("A certain file size is over the buffer size limit.");

                // With a limit of 100, sizes 40, 50 and 30 put 40 and 50 in the current chunk
                // (90); then 90 + 30 = 120 opens a new chunk that holds the 30.
                if (currentSize + itemSize > bufferSizeLimit)
                {
                    // New chunks carry zero in both size fields, because no reference is passed.
                    result.Add(CreateEmptyUserData(null));
                    currentSize = 0;
                    // GetList returns the new chunk's list of the same item type, so the rest of
                    // this call's items go there.
                    target = result.Last().LmUserData.GetList<T>();
                }

                target.Add(item);
                currentSize += itemSize;
            }
        }

        /// <summary>
        /// Unknown item types count as zero bytes.
        /// </summary>
        private static int GetItemSize(object item)
        {
            return item switch
            {
                TemplateItem templateItem => templateItem.Size,
                DatabaseItem databaseItem => databaseItem.Size,
                FontItem fontItem => fontItem.Size,
                ImageItem imageItem => imageItem.Size,
                _ => 0
            };
        }

        /// <summary>
        /// A null reference gives zero size fields. All four lists start empty rather than null, so
        /// GetList results can be added to.
        /// </summary>
        private static LmUserDataWrapper CreateEmptyUserData(LmUserDataWrapper reference)
        {
            return new LmUserDataWrapper
            {
                LmUserData = new LmUserData
                {
                    UserDataMemorySize = reference?.LmUserData.UserDataMemorySize ?? 0,
                    AcceptableBufferSize = reference?.LmUserData.AcceptableBufferSize ?? 0,
                    Template = new List<TemplateItem>(),
                    Database = new List<DatabaseItem>(),
                    Font = new List<FontItem>(),
                    Image = new List<ImageItem>()
                }
            };
        }

        /// <summary>
        /// Package extensions, compared in lower case, are unpacked with the password for the
        /// encrypted kinds only, and their JSON entries are parsed. Other files are decoded as
        /// UTF-8 unchanged, and null input gives an empty string. A package with no JSON entry also
        /// gives an empty string.
        /// </summary>
        public static string GetJsonString(SettingFileData settingFileData, string password)
        {
            if (settingFileData == null)
                return string.Empty;
            
            var tempJsonString = string.Empty;
            if (settingFileData.Extension.ToLower() == DeployData.EXT_DPK || settingFileData.Extension.ToLower() == DeployData.EXT_EDPK || settingFileData.Extension.ToLower() == DeployData.EXT_LDPK || settingFileData.Extension.ToLower() == DeployData.EXT_ELDPK)
            {
                FilePackager.EncryptInfo encryptInfo = settingFileData.Extension.ToLower() == DeployData.EXT_EDPK || settingFileData.Extension.ToLower() == DeployData.EXT_ELDPK ? new FilePackager.EncryptInfo(FilePackager.Model.Other) { Password = password } : null;
                var sfdList = FilePackager.ExtractDpkData(settingFileData.Contents, encryptInfo);
                
                // Each JSON entry must be a JSON object or JObject.Parse throws. Each pass
                // overwrites tempJsonString, so only the last entry's indented text is returned.
                foreach (var tempAllJObject in from sfd in sfdList where sfd?.Extension.ToLower() == DeployData.EXT_JSON select Encoding.UTF8.GetString(sfd.Contents) into tempAllString select JObject.Parse(tempAllString) into tempAllJObject select (JObject)tempAllJObject.DeepClone())
                {
                    tempJsonString = tempAllJObject.ToString();
                }
            }
            else
            {
                tempJsonString = Encoding.UTF8.GetString(settingFileData.Contents);
            }

            return tempJsonString;
        }
    }

    public class LmUserData
    {
        [JsonProperty("userdata_memory_size")] public int UserDataMemorySize { get; set; }
        [JsonProperty("acceptable_buffer_size")] public int AcceptableBufferSize { get; set; }
        [JsonProperty("template")] public List<TemplateItem> Template { get; set; }
        [JsonProperty("database")] public List<DatabaseItem> Database { get; set; }
        [JsonProperty("font")] public List<FontItem> Font { get; set; }
        [JsonProperty("image")] public List<ImageItem> Image { get; set; }

        /// <summary>
        /// Picks the list by comparing T with each item type; any other T throws
        /// InvalidOperationException. The live list is returned, so adding to it changes this
        /// object.
        /// </summary>
        public List<T> GetList<T>()
        {
            if (typeof(T) == typeof(TemplateItem)) return (List<T>)(object)Template;
            if (typeof(T) == typeof(DatabaseItem)) return (List<T>)(object)Database;
            if (typeof(T) == typeof(FontItem)) return (List<T>)(object)Font;
            if (typeof(T) == typeof(ImageItem)) return (List<T>)(object)Image;
            throw new InvalidOperationException("Unknown type");
        }
    }

    public class TemplateItem
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("size")] public int Size { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("updateDate")] public string UpdateDate { get; set; }
        [JsonProperty("linkDB_name")] public string LinkDbName { get; set; }
        [JsonProperty("file_name")] public string FileName { get; set; }
    }

    public class DatabaseItem
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("size")] public int Size { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("updateDate")] public string UpdateDate { get; set; }
        [JsonProperty("file_name")] public string FileName { get; set; }
    }

    public class FontItem
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("size")] public int Size { get; set; }
        [JsonProperty("file_name")] public string FileName { get; set; }
        [JsonProperty("font_name")] public string FontName { get; set; }
        [JsonProperty("checksum")] public int Checksum { get; set; }
    }

    public class ImageItem
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("size")] public int Size { get; set; }
        [JsonProperty("file_name")] public string FileName { get; set; }
    }
    #endregion    
}

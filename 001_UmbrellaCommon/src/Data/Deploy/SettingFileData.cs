using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Umbrella.Common.Data.Deploy
{
    /// <summary>
    /// A device setting file (JSON, dpk, ...) that a deployment package or task carries: either
    /// held in memory (a name and its bytes) or read from a file when its contents are asked for.
    /// A file may get per-device values (extraData, for the JSON paths ExtraSettingProfile lists)
    /// and text replacements (each key replaced by its value) applied as it is read.
    /// </summary>
    public class SettingFileData
    {
        private byte[] _data;
        private readonly FileInfo _file;
        private readonly ExtraSettingProfile _extraData;
        private readonly Dictionary<string, string> _replacementInfo;

        public SettingFileData(string name, byte[] data)
        {
            FullName = name;
            _data = data;
        }

        public SettingFileData(FileInfo file, ExtraSettingProfile extraData = null, Dictionary<string, string> replacementInfo = null)
        {
            _file = file;
            FullName = file.FullName;
            _extraData = extraData;
            _replacementInfo = replacementInfo;
        }

        public string FullName { get; }

        public string Name => Path.GetFileName(FullName);

        public string Extension => Path.GetExtension(FullName);

        public bool Exists => _data != null || (_file != null && File.Exists(_file.FullName));

        public long Length => Contents?.Length ?? 0;

        /// <summary>The bytes of the file, with the per-device values and replacements applied.</summary>
        public byte[] Contents
        {
            get
            {
                if (_data == null && _file != null && File.Exists(_file.FullName))
                {
                    _data = Apply(File.ReadAllBytes(_file.FullName));
                }
                return _data;
            }
            // the deploy engine (002) puts reformatted or re-encrypted bytes back
            set
            {
                _data = value;
            }
        }

        public string ReadAllText()
        {
            return Contents == null ? null : Encoding.UTF8.GetString(Contents);
        }

        public void SetStringData(string text)
        {
            _data = text == null ? null : Encoding.UTF8.GetBytes(text);
        }

        public void SetData(byte[] data)
        {
            _data = data;
        }

        public void CopyContentsTo(Stream stream)
        {
            var contents = Contents ?? new byte[0];
            stream.Write(contents, 0, contents.Length);
        }

        private byte[] Apply(byte[] data)
        {
            if (_extraData == null && (_replacementInfo == null || !_replacementInfo.Any()))
            {
                return data;
            }
            var text = Encoding.UTF8.GetString(data);
            if (_replacementInfo != null)
            {
                text = _replacementInfo.Aggregate(text, (current, pair) => current.Replace(pair.Key, pair.Value));
            }
            if (_extraData != null)
            {
                var json = JObject.Parse(text);
                foreach (var key in ExtraSettingProfile.TargetKeys)
                {
                    var value = _extraData.GetExtraValue(key);
                    if (value != null && json.SelectToken(key) is JValue token)
                    {
                        token.Value = value;
                    }
                }
                text = json.ToString();
            }
            return Encoding.UTF8.GetBytes(text);
        }
    }
}

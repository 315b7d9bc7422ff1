/*
 * Turns one JSON setting into editable state: a JValue or a JArray picks the constructor, which
 * fixes Type and fills the reactive Value text, EnumMembers and MapplyKey. Text holding a '#...#'
 * pair shows as "---", and its inner text goes to MapplyKey.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;

namespace SettingFileEditor.Models
{
    public class ChildProperty
    {
        public enum PropertyType
        {
            TypeString = 0,
            TypeEnum,
            TypeBool,
            TypeInt,
            TypeArray,
            TypeObject,
            TypeNull, //!< NULLが設定されている場合
            TypeOther //!< 論理演算子など, それ以外
        };
        public PropertyType Type { get; }
        public List<string> EnumMembers { get; }
        /// <summary>
        /// 入力時のフォーマット
        /// </summary>
        public string Format { get; }
        public ReactiveProperty<string> Value { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> MapplyKey { get; }
        public JArray ArrayValue { get; }


        /// <summary>
        /// int, string, double, bool
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <param name="enums"></param>
        /// <param name="format"></param>
        public ChildProperty(PropertyType type, JValue value, List<string> enums = null, string format = "")
        {
            Type = type;
            Format = format;
            // A missing JValue and a JValue holding null both land here; objects get no MapplyKey,
            // and other types get an empty one.
            if (value?.Value == null)
            {
                Value.Value = null;
                MapplyKey = type == PropertyType.TypeObject ? null : new ReactiveProperty<string>();
            }
            else
            {
                var text = value.Value.ToString();
                // E.g. "#Name#" shows "---" with MapplyKey "Name", and "a#b#c" gives MapplyKey
                // "abc"; other text gets MapplyKey "". Bool ToString yields "True" or "False",
                // which matches EnumMembers.
                Value.Value = string.IsNullOrEmpty(text) ? "" : IsMapplyKey(text) ? "---": text;
                MapplyKey = new ReactiveProperty<string>(IsMapplyKey(text) 
                    ? Regex.Replace(text, "#(.*)#","$1")
                    : ""); 
            }

            // The list is copied, so later changes to the caller's list don't reach EnumMembers; a
            // null or empty list leaves EnumMembers null.
            if ((enums?.Count ?? 0) > 0)
            {
                EnumMembers = new List<string>();
                EnumMembers.AddRange(enums);
            }

            // Replaces any list passed in.
            if (type == PropertyType.TypeBool)
            {
                EnumMembers = new List<string>()
                {
                    "True",
                    "False",
                };
            }
        }

        /// <summary>
        /// Array
        /// </summary>
        /// <param name="array"></param>
        public ChildProperty(JArray array)
        {
            Type = PropertyType.TypeArray;
            // Null and empty arrays count as 1; e.g. an array of 3 elements puts "3" in place of
            // "**".
            var x = array == null || array.Count == 0 ? 1 : array.Count;
            Value.Value = Properties.Resources.EDITOR_MAPPLY_CSV_FILE_NOT_IMPORTED.Replace("**", x.ToString(CultureInfo.InvariantCulture));
            ArrayValue = array;
        }


        private static bool IsMapplyKey(string text)
        {
            // Any two '#' on one line match; the pair need not span the whole string.
            return Regex.IsMatch(text, @"#.*#");
        }
    }
}

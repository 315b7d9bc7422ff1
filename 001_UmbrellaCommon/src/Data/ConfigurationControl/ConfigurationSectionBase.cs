/*
 * Maps the key=value lines of an ini-style configuration section onto the properties of a derived
 * class, and writes those properties back out as lines. At construction, reflection over
 * attributes on the derived type builds two tables: one from each key to its property, with extra
 * "key.ext" entries for encrypted and hashed values, and one of the nested subsection properties.
 * On reading, SetKeyValue sends each key through duplicate tracking to CheckAndSetIniKey or
 * CheckAndAddList, which check the text against length, range, pattern, enum, time or date rules
 * before assigning the property. On writing, OutputIniKeySection or its new-file variant walks the
 * same attributes through AppendSectionContents and AppendIniKey. KeyAssignedInfo and the
 * per-instance seen-key set carry state from reading to writing, so what gets written depends on
 * which keys the load marked.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Security;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    /// Base for configuration section classes whose properties carry SectionKey, SubSectionName,
    /// validation, cipher and hash attributes; all per-key behaviour is driven by those attributes,
    /// read through reflection on the runtime type.
    /// </summary>
    [Serializable]
    public class ConfigurationSectionBase
    {
        /// <summary>
        /// Maps a subsection name from SubSectionNameAttribute to its property; filled once in the
        /// constructor and only read afterwards.
        /// </summary>
        private readonly  Dictionary<string, PropertyInfo> _subSectionPropertyTable = new Dictionary<string, PropertyInfo>();
        /// <summary>
        /// Always set to the runtime type, both by the constructor and by HasOutputNewItem.
        /// </summary>
        [JsonProperty("section_type")]
        public Type SectionType { get; set; }

        /// <summary>
        /// Maps each key to its property. A cipher or hash key appears twice, as "item" and as
        /// "item.ext", and both entries point to the same property. Lookups are ordinal and
        /// case-sensitive.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, PropertyInfo> KeyPropertyTable = new Dictionary<string, PropertyInfo>();
        /// <summary>
        /// True once a key has been seen while loading; AppendIniKey writes an unlisted key as a
        /// plain line only when its entry here is true.
        /// </summary>
        public Dictionary<string, bool> KeyAssignedInfo = new Dictionary<string, bool>();
        /// <summary>
        /// Non-list keys already set on this instance, so that a second line with the same key is
        /// reported as a duplicate.
        /// </summary>
        private readonly HashSet<string> _hashKey = new HashSet<string>() {};

        /// <summary>
        /// Subsection info must be built before the key loop. Both loops include non-public
        /// instance properties, so private attributed properties also become keys.
        /// </summary>
        public ConfigurationSectionBase()
        {
            MakeSubSectionInfo();
            SectionType = this.GetType();
            foreach (var property in SectionType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // Only properties carrying SectionKeyAttribute become keys; other properties are
                // ignored here.
                var sec = (SectionKeyAttribute)Attribute.GetCustomAttribute(property, typeof(SectionKeyAttribute));
                if (sec != null)
                {
                    var key = sec.SectionItem;
                    // When two properties share a SectionItem, the first one found keeps the key.
                    if (!KeyPropertyTable.ContainsKey(key))
                    {
                        KeyPropertyTable.Add(key, property);
                        KeyAssignedInfo.Add(key, false);
                    }

                    // Example: SectionItem "pass" with Ext "enc" registers "pass.enc" as a second
                    // key for the same property. Dictionary.Add throws if that combined key
                    // already exists.
                    var cipherKey = (CipherKeyAttribute)Attribute.GetCustomAttribute(property, typeof(CipherKeyAttribute));
                    if (cipherKey != null)
                    {
                        // The derived "item.ext" key gets no KeyAssignedInfo entry of its own at
                        // this point.
                        var newCipherKey = key + '.' + cipherKey.Ext;
                        KeyPropertyTable.Add(newCipherKey, property);
                    }

                    // Built the same way as the cipher key; a property with both attributes adds
                    // two suffixed keys.
                    var hashKey = (HashKeyAttribute)Attribute.GetCustomAttribute(property, typeof(HashKeyAttribute));
                    if (hashKey != null)
                    {
                        var newHashKey = key + '.' + hashKey.Ext;
                        KeyPropertyTable.Add(newHashKey, property);
                    }
                }
            }
        }


        /// <summary>
        /// configで定義されたキーの存在チェック
        /// </summary>
        /// <param name="key">キー情報</param>
        /// <returns>true/false</returns>
        public void SetKeyExists(string key, bool exists)
        {
            // The indexer adds the key if it is missing, so this can also record keys that have no
            // property.
            KeyAssignedInfo[key] = exists;
        }

        public bool IsKeyExists(string key)
        {
            bool exists;
            // A key that was never registered counts as absent rather than throwing.
            var value = KeyAssignedInfo.TryGetValue(key, out exists);

            return value && exists;
        }

        /// <summary>
        /// SubSection情報を作成する
        /// </summary>
        private void MakeSubSectionInfo()
        {
            // Runs from the constructor before SectionType is set, so it reads the type directly.
            var thisType = this.GetType();
            
            // サブセクションインスタンスの作成
            foreach (var operty in thisType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var attribute = (SubSectionNameAttribute)Attribute.GetCustomAttribute(operty, typeof(SubSectionNameAttribute));
                if (attribute != null)
                {
                    // Add throws if two properties declare the same subsection name. The property
                    // is looked up again by name on the same type.
                    _subSectionPropertyTable.Add(attribute.Name, thisType.GetProperty(operty.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance));
                }
            }
        }

        /// <summary>
        /// サブセクションとして定義されているかを判定
        /// </summary>
        /// <param name="subSection">サブセクション名</param>
        /// <returns></returns>
        public bool IsSubSectionContained(string subSection)
        {
            if (string.IsNullOrEmpty(subSection))
            {
                return false;
            }

            if (!_subSectionPropertyTable.ContainsKey(subSection))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// サブセクション情報の<see cref="List{T}"/>の判定
        /// </summary>
        /// <param name="subSection">サブセクション名</param>
        /// <returns></returns>
        public bool IsSubSectionList(string subSection)
        {
            if (string.IsNullOrEmpty(subSection))
            {
                return false;
            }

            // A subsection is a list only when its property type is exactly List<T>; other
            // collection types are treated as single subsections.
            if (_subSectionPropertyTable.ContainsKey(subSection))
            {
                var property = _subSectionPropertyTable[subSection];
                if (property == null)
                {
                    return false;
                }

                var type = property.PropertyType;
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// サブセクションリスト<see cref="List{T}"/>の定義クラスのインスタンスを生成する
        /// </summary>
        /// <param name="subSection">サブセクション名</param>
        /// <returns>サブセクションのクラスのインスタンス</returns>
        public ConfigurationSectionBase CreateSubSectionListInstance(string subSection)
        {
            // Expects the property to be a List<T> whose T derives from this class and has a
            // parameterless constructor. The new instance is only returned, not added to the list.
            ConfigurationSectionBase listInstance = null;
            if (string.IsNullOrEmpty(subSection))
            {
                return null;
            }

            if (_subSectionPropertyTable.ContainsKey(subSection))
            {
                var property = _subSectionPropertyTable[subSection];
                if (property == null)
                {
                    return null;
                }

                // GetGenericArguments()[0] is the T of List<T>.
                listInstance = (ConfigurationSectionBase)Activator.CreateInstance(property.PropertyType.GetGenericArguments()[0]);
            }
            return listInstance;
        }

        /// <summary>
        /// サブセクションの定義クラスの情報を取得する
        /// </summary>
        /// <param name="subSection">サブセクション名</param>
        /// <returns>サブセクションのクラス</returns>
        public PropertyInfo GetSubSectionProperty(string subSection)
        {
            if (string.IsNullOrEmpty(subSection))
            {
                return null;
            }

            if (!_subSectionPropertyTable.ContainsKey(subSection))
            {
                return null;
            }


            // The table only holds properties returned by reflection, so this null branch is
            // reached only if a stored entry is null.
            var property =_subSectionPropertyTable[subSection];
            if (property != null)
            {
                return property;
            }

            return null;
        }

        /// <summary>
        /// サブセクションの定義クラスのインスタンスを取得する
        /// </summary>
        /// <param name="subSection">サブセクション名</param>
        /// <returns>サブセクションのクラスのインスタンス</returns>
        public ConfigurationSectionBase GetSubSectionInstance(string subSection)
        {
            ConfigurationSectionBase instance = null;
            if (string.IsNullOrEmpty(subSection))
            {
                return null;
            }

            if (!_subSectionPropertyTable.ContainsKey(subSection))
            {
                return null;
            }

            var property = _subSectionPropertyTable[subSection];
            if (property == null)
            {
                return null;
            }

            // List subsections return null here; their elements are reached through
            // GetSubSectionListInstance instead.
            if (!IsSubSectionList(subSection))
            {
                instance = (ConfigurationSectionBase)property.GetValue(this, null);
            }
            return instance;
        }

        /// <summary>
        /// サブセクションのリスト<see cref="List{T}"/>の定義クラスのインスタンスを取得する
        /// </summary>
        /// <param name="subSection">サブセクション名</param>
        /// <param name="index">リストのインデックス</param>
        /// <returns>サブセクションのリストの定義クラスのインスタンス</returns>
        private ConfigurationSectionBase GetSubSectionListInstance(string subSection, int index)
        {
            ConfigurationSectionBase instance = null;
            // Returns null for a negative index and for an index at or past the end of the list;
            // AppendSectionContents relies on that null to end its loop.
            if (string.IsNullOrEmpty(subSection) || (index < 0))
            {
                return null;
            }

            if (!_subSectionPropertyTable.ContainsKey(subSection))
            {
                return null;
            }

            var property = _subSectionPropertyTable[subSection];
            if (property == null)
            {
                return null;
            }

            if (index >= 0)
            {
                // The list property must hold a non-null list for the Count check.
                var list = (IList)_subSectionPropertyTable[subSection].GetValue(this, null);

                if (list.Count > index)
                {
                    instance = (ConfigurationSectionBase)list[index];
                }
            }

            return instance;
        }

        /// <summary>
        /// キー名の妥当性を判定
        /// </summary>
        /// <param name="key">キー名</param>
        /// <returns>妥当性</returns>
        public bool IsKeyValid(string key)
        {
            // True for both the plain key and its "item.ext" cipher or hash form.
            return KeyPropertyTable.ContainsKey(key);
        }

        /// <summary>
        /// キー名がリスト形式かを判定
        /// </summary>
        /// <param name="key">キー名</param>
        /// <returns>リストの場合にはtrue</returns>
        public bool IsList(string key)
        {
            bool flag = false;

            if (KeyPropertyTable.ContainsKey(key))
            {
                var type = KeyPropertyTable[key].PropertyType;
                // Only List<T> counts as a list key; list keys are loaded value by value through
                // CheckAndAddList and written as one line per element.
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    flag = true;
                }
            }
            return flag;
        }

        /// <summary>
        /// 新規ファイル出力対象の項目が定義されているかを判定
        /// </summary>
        /// <returns></returns>
        public bool HasOutputNewItem()
        {
            // Scans the attributes afresh instead of using KeyPropertyTable, and returns at the
            // first key flagged AppendOutputNew.
            SectionType = this.GetType();
            foreach (var property in SectionType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var sec = (SectionKeyAttribute)Attribute.GetCustomAttribute(property, typeof(SectionKeyAttribute));
                if (sec != null)
                {
                    if (sec.AppendOutputNew)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// セクションの出力要否を返す。
        /// </summary>
        /// <returns></returns>
        public virtual bool NeedOutputSection()
        {
            // The base requests section output only for a section marked for an export file.
            // Derived sections override this.
            return IsExportSection;
        }

        /// <summary>Marks a section that an export file carries (014's profile export).</summary>
        public bool IsExportSection { get; set; }

        /// <summary>
        /// キー名と値の整合性をチェックし、その値をセットする
        /// </summary>
        /// <param name="key">キー名</param>
        /// <param name="value">値</param>
        /// <returns>処理結果</returns>
        public virtual ConfigurationControlBase.ParseIniFileError CheckAndSetIniKey(string key, string value)
        {
            // Lower-cases the key before the lookup, so a key written in any case in the file
            // matches only a lower-case SectionItem and Ext.
            key = key.ToLowerInvariant();

            // A key not in the table yields SyntaxErrorInvalidKeyDefinition and the line is not
            // applied.
            if (KeyPropertyTable.ContainsKey(key))
            {
                var property = KeyPropertyTable[key];

                // Both "item" and "item.ext" resolve to the same property, so the cipher and hash
                // handlers decide from the key suffix which form they received. Both are called
                // with duplicate checking on.
                var cipherKey = (CipherKeyAttribute)Attribute.GetCustomAttribute(property, typeof(CipherKeyAttribute));
                if (cipherKey != null)
                {
                    return CheckAndSetCipherKey(key, value, cipherKey.Ext, true);
                }

                var hashKey  = (HashKeyAttribute)Attribute.GetCustomAttribute(property, typeof(HashKeyAttribute));
                if (hashKey != null)
                {
                    return CheckAndSetHashKey(key, value, hashKey.Ext, true);
                }
                // Keys without a cipher or hash attribute are checked and stored according to the
                // property type.
                return CheckAndSetTempValue(KeyPropertyTable[key], value);
            }
            return ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
        }

        /// <summary>
        /// key、value情報を基に、対処のプロパティの型に即して値を確認し、チェック情報を返す
        /// </summary>
        /// <param name="property">対象プロパティ情報</param>
        /// <param name="value">対象値</param>
        /// <returns></returns>
        public ConfigurationControlBase.ParseIniFileError CheckAndSetTempValue(PropertyInfo property, string value)
      {
            ConfigurationControlBase.ParseIniFileError ret;
            // Type.GetTypeCode reports an enum by its underlying type, so an int-based enum
            // arrives in the Int32 case and is split off by IsEnum.
            switch (Type.GetTypeCode(property.PropertyType))
            {
                // Enums whose underlying type is not int fall to the default case and are
                // rejected.
                case TypeCode.Int32:
                    if (property.PropertyType.IsEnum)
                    {
                       ret = CheckAndSetEnum(property, value);
                    }
                    else
                    {
                       ret = CheckAndSetInt(property, value);
                    }
                    break;

                case TypeCode.String:
                    // DateFormatAttribute takes priority over TimeKeyAttribute when a string
                    // property carries both.
                    if (Attribute.GetCustomAttribute(property, typeof(DateFormatAttribute)) != null)
                    {
                        ret = CheckAndSetDateFormat(property, value);
                    }
                    else
                    {
                      // Without TimeKeyAttribute the string is checked with CheckString (length
                      // and pattern) only.
                      ret = Attribute.GetCustomAttribute(property, typeof(TimeKeyAttribute)) == null ? CheckAndSetString(property, value) : CheckAndSetTime(property, value);
                    }
                    break;

                case TypeCode.Boolean:
                      ret = CheckAndSetBool(property, value);
                    break;
                // Any other property type, such as long or DateTime, cannot be set from a file and
                // is reported as an invalid key.
                default:
                    ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// リストへの１件登録
        /// </summary>
        /// <param name="property">対象プロパティ情報</param>
        /// <param name="checkList">登録値</param>
        /// <returns></returns>
        public int CheckAndSetList(PropertyInfo property, List<string> checkList)
        {
            // Returns 0 when every item was added, otherwise the 1-based position of the first
            // item that failed.
            var checkErrorKey = 0;
            var index = 0;

            // Non-list properties are left unchanged and the result is 0.
            if (property.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
            {
                // 値をクリアする
                var propertyType = this.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.PropertyType;
                if(propertyType != null)
                {
                    // Replaces the current list with a new empty one, so earlier values are
                    // dropped before the new items are added.
                    var instance = Activator.CreateInstance(propertyType);
                    this.GetType().InvokeMember(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null, this, new object[] { instance });
                }

                // 値を再登録する
                foreach(var item in checkList)
                {
                    // The position counts every item, including the one that fails. Example:
                    // ["a","b","a"] adds a and b, then the third item fails as a duplicate, so the
                    // result is 3 and the list keeps a and b.
                    ++index;
                    var result = CheckAndAddList(property, item);
                    if (!result.Item1)
                    {
                        checkErrorKey=index;
                        break;
                    }
                }
            }
            // Items after the failing one are not added, but items before it stay in the list.
            return checkErrorKey;
        }



        private ConfigurationControlBase.ParseIniFileError CheckAndSetInt(PropertyInfo property, string value)
        {

            // The value is parsed twice: once in CheckInt for validation and again here to obtain
            // the number to store.
            var ret = CheckInt(property, value);
            if (ret == ConfigurationControlBase.ParseIniFileError.Normal)
            {
                // InvokeMember with SetProperty works for non-public setters as well, since the
                // binding flags include NonPublic.
                Int32.TryParse(value, out var tmp);
                this.GetType().InvokeMember(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null, this, new object[] { tmp });
            }
            return ret;
        }

        private ConfigurationControlBase.ParseIniFileError CheckAndSetString(PropertyInfo property, string value)
        {
            // The property is set only when validation passes; on error it keeps its previous
            // value.
            ConfigurationControlBase.ParseIniFileError ret = CheckString(property, value);
            if (ret == ConfigurationControlBase.ParseIniFileError.Normal)
            {
                this.GetType().InvokeMember(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null, this, new object[] { value });
            }
            return ret;
        }

        /// <summary>
        /// リストの登録判定
        /// </summary>
        /// <param name="property">対象プロパティ情報</param>
        /// <param name="value">対象値</param>
        /// <returns></returns>
        public (bool, ConfigurationControlBase.ParseIniFileError) CheckAndAddList(PropertyInfo property, string value)
        {
            (bool, ConfigurationControlBase.ParseIniFileError) ret = (false, ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition);
            // A null value yields (false, SyntaxErrorInvalidKeyDefinition) without touching the
            // list.
            if (value != null)
            {
                // When CheckString fails, the generic invalid-key error is returned rather than
                // CheckString's own result.
                var result = CheckString(property, value);
                if (result == ConfigurationControlBase.ParseIniFileError.Normal)
                {
                    ret = (true, ConfigurationControlBase.ParseIniFileError.Normal);

                    // Changes the list object already held by the property, so the property must
                    // already hold a non-null List<string>.
                    var list = (List<string>)property.GetValue(this, null);

                    // Contains uses case-sensitive string equality, so "A" and "a" are two
                    // entries. A repeated value returns false with
                    // SyntaxErrorDuplicatedKeyDefinition.
                    if (!list.Contains(value))
                    {
                        list.Add(value);

                        var type = this.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.PropertyType;
                        if (type != null)
                        {
                            var instance = list;
                            // Assigns the same list object back through the setter, so a derived
                            // setter runs after each added item.
                            this.GetType().InvokeMember(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null, this, new object[] { instance});
                        }
                    }
                    else
                    {
                        ret = (false, ConfigurationControlBase.ParseIniFileError.SyntaxErrorDuplicatedKeyDefinition);
                    }
                }
            }
            return ret;
        }

        private ConfigurationControlBase.ParseIniFileError CheckAndSetEnum(PropertyInfo property, string value)
        {
            string name = string.Empty;
            // FindEnumName returns, through name, the enum member name whose file keyword matches
            // the value.
            var ret = FindEnumName(property, value, ref name);
            if (ret == ConfigurationControlBase.ParseIniFileError.Normal)
            {
                // The enum type comes from the current value's runtime type, which for an enum
                // property is the enum type itself.
                var eval = Enum.Parse(property.GetValue(this, null).GetType(), name);
                this.GetType().InvokeMember(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null, this, new object[] { eval });
            }

            return ret;
        }

        private ConfigurationControlBase.ParseIniFileError CheckInt(PropertyInfo property, string value)
        {
            var ret = ConfigurationControlBase.ParseIniFileError.Normal;
            // int.TryParse uses the current culture and fails on overflow, so a value past int's
            // range is rejected as invalid.
            if (int.TryParse(value, out var check))
            {
                var rangeAttribute = (ValidationValueAttribute)Attribute.GetCustomAttribute(property, typeof(ValidationValueAttribute));
                if (rangeAttribute != null)
                {
                    // Min and Max are both inclusive. Example: with Min 1 and Max 10, "10" passes
                    // while "0" and "11" fail.
                    if (rangeAttribute.Max < check)
                    {
                        ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                    }

                    if (rangeAttribute.Min > check)
                    {
                        ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                    }
                }
            }
            else
            {
                // Non-numeric text is invalid even when the property has no range attribute.
                ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
            }

            return ret;
        }

        public ConfigurationControlBase.ParseIniFileError CheckString(PropertyInfo property, string value)
        {
            var ret = ConfigurationControlBase.ParseIniFileError.Normal;

            var length = (ValidationLengthAttribute)Attribute.GetCustomAttribute(property, typeof(ValidationLengthAttribute));
            var regular = (ValidationRegExAttribute)Attribute.GetCustomAttribute(property, typeof(ValidationRegExAttribute));

            // The length bounds are inclusive and also apply to an empty string, so MinLength 1
            // rejects "".
            if (length != null)
            {
                if ((value.Length < length.MinLength) || (length.MaxLength < value.Length))
                {
                    ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                }
            }

            // The pattern is skipped for an empty string, so an empty value passes when there is
            // no length attribute.
            if (regular != null && value != string.Empty)
            {
                // Regex.IsMatch succeeds if the pattern matches anywhere in the value, so a check
                // of the whole value depends on anchors in the pattern itself.
                if (Regex.IsMatch(value, regular.Reg) == false)
                {
                    ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                }
            }


            return ret;
        }

        private ConfigurationControlBase.ParseIniFileError FindEnumName(PropertyInfo property, string value, ref string name)
        {
            ConfigurationControlBase.ParseIniFileError ret;
            // An empty value never matches an enum member.
            if (value != string.Empty)
            {
                ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                var enumType = property.GetValue(this, null).GetType();
                foreach (var x in Enum.GetNames(enumType))
                {
                    var fi = enumType.GetField(x);
                    // Members without EnumKeyValInfoAttribute cannot be chosen from a file,
                    // because only the attribute's Keyval is compared, not the member name.
                    var enumAttr = (EnumKeyValInfoAttribute)Attribute.GetCustomAttribute(fi, typeof(EnumKeyValInfoAttribute), false);
                    if (enumAttr != null)
                    {
                        // Matching ignores case; the first member in name order whose Keyval
                        // matches wins.
                        if (value.Equals(enumAttr.Keyval, StringComparison.OrdinalIgnoreCase))
                        {
                            ret = ConfigurationControlBase.ParseIniFileError.Normal;
                            name = x;
                            break;
                        }
                    }
                }
            }
            else
            {
                ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
            }

            return ret;
        }

        private ConfigurationControlBase.ParseIniFileError CheckAndSetBool(PropertyInfo property, string value)
        {
            var ret = ConfigurationControlBase.ParseIniFileError.Normal;
            // Only the exact lower-case words "yes" and "no" are accepted; "Yes", "true" or "1"
            // are invalid.
            if (value.Equals("yes", StringComparison.Ordinal))
            {
                this.GetType().InvokeMember(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null, this, new object[] { (bool)true });
            }
            else if (value.Equals("no", StringComparison.Ordinal))
            {
                this.GetType().InvokeMember(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null, this, new object[] { (bool)false });
            }
            else
            {
                ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
            }

            return ret;
        }

        public ConfigurationControlBase.ParseIniFileError CheckAndSetTime(PropertyInfo property, string value)
        {
            var ret = ConfigurationControlBase.ParseIniFileError.Normal;

            // An empty value is invalid for a time key. If the attribute is missing, the result is
            // Normal and nothing is set.
            if (value != string.Empty)
            {
                var timeAttr = (TimeKeyAttribute)Attribute.GetCustomAttribute(property, typeof(TimeKeyAttribute));
                if (timeAttr != null)
                {
                    // The attribute's pattern must ensure at least two numeric parts separated by
                    // ':' before the split below.
                    if (Regex.IsMatch(value, timeAttr.Reg) == false)
                    {
                        ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                    }
                    else
                    {
                        // Zero-pads the hour and minute parts to two digits. Example: "9:5" is
                        // stored as "09:05"; any part after the second colon is dropped.
                        var strings = value.Split(':');
                        string setValue = int.Parse(strings[0], CultureInfo.InvariantCulture).ToString("D2", CultureInfo.InvariantCulture) +
                                          ':' +
                                          int.Parse(strings[1], CultureInfo.InvariantCulture).ToString("D2", CultureInfo.InvariantCulture);
                        this.GetType().InvokeMember(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null, this, new object[] { setValue });
                    }
                }
            }
            else
            {
                // Only the empty case reaches this branch; a pattern failure is handled above.
                ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
            }

            return ret;
        }

        public ConfigurationControlBase.ParseIniFileError CheckAndSetDateFormat(PropertyInfo property, string value)
        {
            // Lengths are checked before the empty test, so a minimum length above zero rejects an
            // empty value.
            var length = (ValidationLengthAttribute)Attribute.GetCustomAttribute(property, typeof(ValidationLengthAttribute));

            // 設定値の桁数チェック(現状前後チェックはない)
            if (length != null)
            {
                if ((value.Length < length.MinLength) || (length.MaxLength < value.Length))
                {
                    return ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                }
            }

            // An empty value is accepted without setting the property, which keeps its previous
            // value.
            if (value == string.Empty)
            {
                return ConfigurationControlBase.ParseIniFileError.Normal;
            }

            try
            {
                // Formatting the current time with the en-US culture serves only as a test: a
                // format string it cannot apply throws and is reported as invalid. The stored
                // value is the format string itself.
                var dt = DateTime.Now.ToString(value, new CultureInfo("en-US"));
                this.GetType().InvokeMember(property.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null, this, new object[] { value });
            }
            catch (Exception)
            {
                return ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
            }

            return ConfigurationControlBase.ParseIniFileError.Normal;
        }

        /// <summary>
        /// セクション以下の設定内容をフィールドにセットする
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="value">値</param>
        /// <returns></returns>
        public virtual ConfigurationControlBase.ParseIniFileError SetKeyValue(string key, string value)
        {
            // Entry point for one loaded key=value line. List keys collect values, and every other
            // key may appear only once per instance.
            var ret = ConfigurationControlBase.ParseIniFileError.Normal;
            // Marks the key before validation, so a line with a bad value still counts as
            // assigned. For a key such as "item.ext" this adds a separate entry and leaves the
            // plain "item" entry unchanged.
            KeyAssignedInfo[key] = true;
         
            // IsList uses the key as given, while CheckAndSetIniKey lower-cases it first.
            if (IsList(key))
            {
                var result = CheckAndAddList(KeyPropertyTable[key], value);
                var flag = result.Item1;
                if (!flag)
                {
                    ret = result.Item2;
                }
            }
            else
            {
                // HashSet.Add returns false for a key already seen, which is reported as a
                // duplicate. "item" and "item.ext" are separate entries here; the cipher and hash
                // handlers catch a repeat across the two forms.
                if (_hashKey.Add(key))
                {
                    ret = CheckAndSetIniKey(key, value);
                }
                else
                {
                    ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorDuplicatedKeyDefinition;
                }
            }
            return ret;
        }

        /// <summary>
        /// デフォルト出力
        /// </summary>
        /// <param name="key">キー名</param>
        /// <returns>出力一覧</returns>
        public List<string> OutputSectionKeys(string key)
        {
            // Returns an empty list when no formatter method is found or when the single-key
            // formatter gives an empty line.
            var value = new List<string>();

            if (IsList(key))
            {
                // Type.GetMethod looks the public formatter up by name on the runtime type, then
                // invokes it.
                var method = this.GetType().GetMethod("OutputIniKeyList");
                if (method != null)
                {
                    value = (List<string>)method.Invoke(this, new object[] { key });
                }
            }
            else
            {
                // Single-key output produces at most one line.
                var method = this.GetType().GetMethod("OutputIniKey");
                if (method != null)
                {
                    var line = (string)method.Invoke(this, new object[] { key });
                    if (!string.IsNullOrEmpty(line))
                    {
                        value.Add(line);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// リスト情報をiniファイル形式の出力に変換
        /// </summary>
        /// <param name="key">キー名</param>
        /// <returns>リスト出力</returns>
        public List<string> OutputIniKeyList(string key)
        {
            // Resolves the property again by name on the runtime type. A null result returns null
            // rather than an empty list.
            var targetProperty = this.GetType().GetProperty(KeyPropertyTable[key].Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (targetProperty == null)
            {
                return null;
            }

            // One line per element. Example: key "server" holding ["a","b"] gives "server=a" and
            // "server=b".
            return ((List<string>)targetProperty.GetValue(this, null)).Select(i => key + "=" + i).ToList();
        }

        /// <summary>
        /// 標準出力
        /// </summary>
        /// <param name="key">キー名</param>
        /// <returns></returns>
        public string OutputIniKey(string key)
        {
            var line = string.Empty;
            var targetProperty = this.GetType().GetProperty(KeyPropertyTable[key].Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (targetProperty == null)
            {
                return line;
            }

            // Types other than int, enum, string and bool give an empty line.
            switch (Type.GetTypeCode(targetProperty.PropertyType))
            {
                case TypeCode.Int32:
                    // Enums are written using the EnumKeyValInfo keyword, as in reading, not the
                    // member name.
                    if (targetProperty.PropertyType.IsEnum)
                    {
                        line = key + "=" + OutputEnum(key);
                    }
                    else
                    {
                        // A negative number is written as an empty value, for example "retry=" for
                        // -1.
                        line = key + "=" + OutputInt(key);
                    }
                    break;

                case TypeCode.String:
                    var attribute = (CipherKeyAttribute)Attribute.GetCustomAttribute(targetProperty, typeof(CipherKeyAttribute));

                    // A cipher property is written only in its encrypted "item.ext" form, never as
                    // plain text.
                    if (attribute != null)
                    {
                        // Called with the suffixed key itself, the line stays empty, so the
                        // encrypted value is written once under the plain key's turn. The test is
                        // an ordinal suffix match on the key.
                        if (!key.EndsWith(attribute.Ext, StringComparison.Ordinal))
                        {
                            var value = OutputString(key);
                            if (!string.IsNullOrEmpty(value))
                            {
                                // Example: key "pass" with Ext "enc" gives "pass.enc=" followed by
                                // CipherString's portable text, encrypted with the attribute's
                                // CryptKey. An empty or null value gives no line.
                                var setKey = key + "." + attribute.Ext;
                                CipherString cipherString = new CipherString();
                                cipherString.EncryptString(value, attribute.CryptKey);
                                line = setKey + "=" + cipherString.GetPortableString();
                            }
                        }
                    }
                    else
                    {
                        // データ出力形態がハッシュ値の場合
                        var hashAttribute = (HashKeyAttribute)Attribute.GetCustomAttribute(targetProperty, typeof(HashKeyAttribute));
                        // Hash properties already hold the hashed form, since CheckAndSetHashKey
                        // stores the hash, so the value is written as is under "item.ext".
                        if (hashAttribute != null)
                        {
                            if (!key.EndsWith(hashAttribute.Ext, StringComparison.Ordinal))
                            {
                                var value = OutputString(key);
                                if (!string.IsNullOrEmpty(value))
                                {
                                    var setKey = key + "." + hashAttribute.Ext;
                                    line = setKey + "=" + value;
                                }
                            }
                        }
                        else
                        {
                            // A plain string is written even when empty or null, giving "key=".
                            line = key + "=" + OutputString(key);
                        }
                    }
                    break;

                // Written as "yes" or "no", the same words CheckAndSetBool accepts.
                case TypeCode.Boolean:
                    line = key + "=" + OutputBool(key);
                    break;

            }
            return line;
        }

        private string OutputInt(string key)
        {
            // The unboxing cast requires the property to be an int.
            int value = (int)KeyPropertyTable[key].GetValue(this, null);
            return value >= 0 ? value.ToString() : string.Empty;
        }

        private string OutputEnum(string key)
        {
            var value = string.Empty;
            var enumType = KeyPropertyTable[key].GetValue(this, null).GetType();
            // Enum.GetName returns null for a value with no named member, and that case is written
            // as an empty value.
            var name = Enum.GetName(enumType, KeyPropertyTable[key].GetValue(this, null));
            if (name != null)
            {
                var enumAttr = (EnumKeyValInfoAttribute)Attribute.GetCustomAttribute(enumType.GetField(name), typeof(EnumKeyValInfoAttribute), false);
                // The member must carry EnumKeyValInfoAttribute for its keyword to be read here.
                value = enumAttr.Keyval;
            }

            return value;
        }

        private string OutputString(string key)
        {
            var value = (string)KeyPropertyTable[key].GetValue(this, null);
            return value;
        }

        private string OutputBool(string key)
        {
            var value = (bool)KeyPropertyTable[key].GetValue(this, null);
            // Any false value, including the default, is written as "no".
            return (value == false) ? "no" : "yes";
        }

        /// <summary>
        /// 定義情報に基づいてiniファイルの内容を作成する
        /// </summary>
        /// <param name="hashKey">キーのチェック</param>
        /// <returns>フォーマットした情報</returns>
        public List<string> AppendSectionContents(HashSet<string> hashKey, bool isNewFile = false)
        {
            // Writes this section's own keys, then each subsection in property order, each one
            // under a "<name>" header line.
            var lines = new List<string>();

            // このインスタンスのプロパティ一覧取得
            var localSectionProperties = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            // このインスタンスのICS設定(ICSパラメータ)を出力
            var contents = AppendIniKey(hashKey, isNewFile);
            // hashKey is shared with AppendIniKey, so a SectionItem already written by an earlier
            // call with the same set is not written again.
            lines.AddRange(contents);


            foreach (var property in localSectionProperties)
            {
                // サブセクションを含んでいるかを判断し、含んでいる場合には定義内容を出力する
                var attribute = (SubSectionNameAttribute)Attribute.GetCustomAttribute(property, typeof(SubSectionNameAttribute));
                // Only properties with SubSectionNameAttribute are treated as subsections; their
                // names come from the attribute, not the property name.
                if (attribute != null)
                {
                    // サブセクション名を取得する
                    string subSectionName = attribute.Name;

                    // サブセクションを判定する(Listか否か)を判定する
                    if (!IsSubSectionList(subSectionName))
                    {
                        // Listではない通常のサブセクションの場合

                        // サブセクションのインスタンスを作成する
                        ConfigurationSectionBase subSectionInstance = GetSubSectionInstance(subSectionName);

                        // サブセクションのインスタンスが作成された(サブセクションがあった)場合
                        if (subSectionInstance != null)
                        {
                            // サブセクションの内容

                            // 出力するセクション名の編集
                            lines.Add('<' + subSectionName + '>');

                            // サブセクション以下の内容
                            contents = subSectionInstance.AppendIniKey(new HashSet<string>());
                            // A single subsection writes only its own keys in existing-file mode
                            // with a fresh set; subsections nested inside it and the isNewFile
                            // flag are not passed on. A null subsection property writes nothing,
                            // not even its header.
                            lines.AddRange(contents);
                        }

                    }
                    else
                    {
                        // Listのサブセクションの場合

                        // リストを１件ずつ取り出し、内容を出力していく
                        int count = 0;
                        // Each list element gets its own "<name>" header. Example: two elements
                        // give header, keys, header, keys. Elements go through the virtual
                        // OutputIniKeySection, so their own subsections are written as well.
                        ConfigurationSectionBase subSectionInstance;

                        // サブセクションのインスタンスを作成する
                        while ((subSectionInstance = GetSubSectionListInstance(subSectionName, count++)) != null)
                        {
                            // サブセクションが作成できた場合

                            // 出力するセクション名の編集
                            lines.Add('<' + subSectionName + '>');

                            // サブセクション以下の内容
                            contents = subSectionInstance.OutputIniKeySection();
                            lines.AddRange(contents);
                        }
                    }
                }
            }
            // Output lines carry no section header for this instance itself; any header is added
            // by the caller.
            return lines;
        }

        /// <summary>
        /// iniファイルの内容を作成する
        /// </summary>
        /// <param name="hashKey">キーのチェック</param>
        /// <returns>フォーマットした情報</returns>
        public List<string> AppendIniKey(HashSet<string> hashKey, bool isNewFile = false)
        {
            // Decides per key whether to write it. Loaded keys are always written, lists only when
            // non-empty, and unloaded keys depend on new-file mode and the attribute flags.
            var lines = new List<string>();

            // このインスタンスのプロパティ一覧取得
            var properties = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            // プロパティを１件ずつ取り出し、内容を出力していく
            foreach (var property in properties)
            {
                var attribute = (SectionKeyAttribute)Attribute.GetCustomAttribute(property, typeof(SectionKeyAttribute));
                if (attribute != null)
                {
                    // A null set writes nothing. Add returns false for a SectionItem already
                    // written, so only the first property with a given SectionItem is written.
                    if ((hashKey != null) && (attribute.SectionItem != null) && (hashKey.Add(attribute.SectionItem)))
                    {
                        // Listの定義の場合(Listの場合には常時出力、Listのカウントがあるものを出力)
                        if (IsList(attribute.SectionItem))
                        {
                            object value = (object)property.GetValue(this, null);
                            // Count is read through reflection on the property type; a null list
                            // would fail here.
                            PropertyInfo propertyCount = property.PropertyType.GetProperty("Count");

                            if (propertyCount != null)
                            {
                                // Listの件数が０件を超えている場合
                                if ((int)propertyCount.GetValue(value, null) > 0)
                                {
                                    // An empty list gives no lines at all, not even "key=".
                                    var listLines = OutputIniKeyList(attribute.SectionItem);
                                    lines.AddRange(listLines);
                                }
                            }
                        }
                        else
                        {
                            // Listの定義以外の場合
                            var isAssigned = KeyAssignedInfo.TryGetValue(attribute.SectionItem, out var hit);

                            // A key marked assigned is always written, including a blank result
                            // such as a cipher key with an empty value.
                            if (isAssigned && hit)
                            {
                                // 定義された項目を出力
                                var line = OutputIniKey(attribute.SectionItem);
                                lines.Add(line);
                            }
                            else
                            {
                                // In new-file mode only keys flagged AppendOutputNew are added as
                                // defaults; ForceOutput, cipher, hash and hidden-item rules apply
                                // only when rewriting an existing file.
                                if (isNewFile)
                                {
                                    // 定義されていない項目の場合(新規ファイルの場合は)、対象の出力対象項目に設定されているものを出力(キーがない場合もある)
                                    if (attribute.AppendOutputNew)
                                    {
                                        // ここでの出力時の値の中身が未設定などをチェックしても仕方がないので、値が空文字返って来た場合は処理を行わないようにする
                                        var line = OutputIniKey(attribute.SectionItem);
                                        // Skips empty lines, for example a cipher key with no
                                        // value.
                                        if (!string.IsNullOrEmpty(line))
                                        {
                                            lines.Add(line);
                                        }
                                    }
                                }
                                else
                                {
                                    // 出力対象項目に設定されている、もしくは重要情報に設定されている、もしくは隠し項目出力判定までされているものを出力(キーがない場合もある)
                                    bool isParamExists = false;
                                    // Cipher and hash keys that were not in the file are still
                                    // written when they hold a value.
                                    var cipherKey = (CipherKeyAttribute)Attribute.GetCustomAttribute(property, typeof(CipherKeyAttribute));
                                    if (cipherKey != null)
                                    {
                                        // 暗号化キーの出力チェックをtrueに
                                        isParamExists = true;

                                    }

                                    var hashKeyAttribute = (HashKeyAttribute)Attribute.GetCustomAttribute(property, typeof(HashKeyAttribute));
                                    if (hashKeyAttribute != null)
                                    {
                                        // ハッシュキーの出力チェックをtrueに
                                        isParamExists = true;
                                    }

                                    // Certain keys are written only when a companion IsOutput...
                                    // property on this instance is true.
                                    bool needOutputHiddenItem = SetOutputHiddenItemFlag(properties, property);

                                    // Any one of ForceOutput, a cipher or hash attribute, or the
                                    // hidden-item flag is enough to write the key.
                                    if (attribute.ForceOutput || isParamExists || needOutputHiddenItem)
                                    {
                                        // ここでの出力時の値の中身が未設定などをチェックしても仕方がないので、値が空文字返って来た場合は処理を行わないようにする
                                        var line = OutputIniKey(attribute.SectionItem);
                                        if (!string.IsNullOrEmpty(line))
                                        {
                                            lines.Add(line);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return lines;
        }

        /// <summary>
        /// 隠し項目の設定に有効な(出力を行う)フラグが定義されている場合には有効設定を返す、定義されていない場合にはデフォルトとして無効を返す
        /// </summary>
        /// <param name="properties">このインスタンスの定義プロパティ情報</param>
        /// <param name="targetProperty">出力対象プロパティ</param>
        /// <returns></returns>
        private bool SetOutputHiddenItemFlag(PropertyInfo[] properties, PropertyInfo targetProperty)
        {
            try
            {
                // Each listed property name maps to a companion property named "IsOutput" plus the
                // same name. Example: "Checksum" is written when IsOutputChecksum is true. Any
                // other name gives null and thus false.
                PropertyInfo hiddenItemControlProperty = targetProperty.Name switch
                {
                    "ThresholdEnable" => properties.FirstOrDefault(x => x.Name == "IsOutputThresholdEnable"),
                    "SettingSendReplaceDrumByStock" => properties.FirstOrDefault(x => x.Name == "IsOutputSettingSendReplaceDrumByStock"),
                    "LogItemInkTonerRemainingLife" => properties.FirstOrDefault(x => x.Name == "IsOutputLogItemInkTonerRemainingLife"),
                    "LogItemCoverage" => properties.FirstOrDefault(x => x.Name == "IsOutputLogItemCoverage"),
                    "Checksum" => properties.FirstOrDefault(x => x.Name == "IsOutputChecksum"),
                    _ => null,
                };

                if (hiddenItemControlProperty != null)
                {
                    // A companion that is not a bool makes the cast throw, and the catch below
                    // turns that into false.
                    return (bool)hiddenItemControlProperty.GetValue(this, null);
                }
            }
            catch (Exception)
            {
                // Any reflection or cast failure means the hidden item is not written.
                return false;
            }
            return false;
        }

        /// <summary>
        /// 定義情報に基づいてiniファイルの内容を作成する
        /// </summary>
        /// <returns>フォーマットした情報</returns>
        public virtual List<string> OutputIniKeySection()
        {
            // Existing-file mode: a fresh set, so no key has been written yet, and isNewFile is
            // false.
            var lines = new List<string>();

            // ICS側の設定明細一覧を出力
            var icsContents = AppendSectionContents(new HashSet<string>());
            lines.AddRange(icsContents);

            return lines;
        }

        /// <summary>
        /// 新規ファイルが作成される
        /// 得意先向けデフォルト値を作成する
        /// </summary>
        /// <returns>フォーマットした情報</returns>
        public virtual List<string> OutputIniKeySectionForNewIniFile()
        {
            // Same walk as OutputIniKeySection, but unloaded keys are written only when flagged
            // AppendOutputNew.
            var lines = new List<string>();

            // ICS側の設定明細一覧を出力
            var icsContents = AppendSectionContents(new HashSet<string>(), true);
            lines.AddRange(icsContents);

            return lines;
        }


        /// <summary>
        /// 処理指定された必要最低限の処理項目がiniで定義されているかを判定
        /// </summary>
        /// <param name="errorItem">エラーとなったキー名</param>
        /// <returns></returns>
        public ConfigurationControlBase.ParseIniFileError CheckIndispensableKeys(ref string errorItem)
        {
            // Returns the first ForceOutput key found empty, through errorItem, along with
            // SyntaxErrorInvalidKeyDefinition; Normal means every such key has a value.
            var ret = ConfigurationControlBase.ParseIniFileError.Normal;

            // セクション内のキー定義存在チェック
            foreach (var check in this.GetType().GetProperties())
            {
                // GetProperties() with no flags returns public properties only, so a ForceOutput
                // key on a non-public property is not checked here.
                var attribute = (SectionKeyAttribute)Attribute.GetCustomAttribute(check, typeof(SectionKeyAttribute));
                if (attribute != null)
                {
                    if (attribute.ForceOutput)
                    {
                        // 存在の判定
                        var data = check.GetValue(this, null);
                        // A list counts as missing when it has no elements; it must not be null
                        // for the Count cast.
                        if (IsList(attribute.SectionItem))
                        {
                            // List形式の場合
                            if (((IList)data).Count == 0)
                            {
                                errorItem = attribute.SectionItem;
                                ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                                break;
                            }
                        }
                        else
                        {
                            // Listではない場合
                            if (data == null)
                            {
                                // Only a null value counts as missing, so int, bool and enum
                                // properties always pass, and an empty string also passes.
                                errorItem = attribute.SectionItem;
                                ret = ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                                break;
                            }
                        }
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// セクション内容の妥当性チェックを行う
        /// (独自処理が必要な場合には下記メソッドをオーバーライドして使用してください)
        /// </summary>
        /// <returns>チェック結果</returns>
        public virtual ConfigurationControlBase.ParseIniFileError CheckSectionSetting(ref string errorItem)
        {
            // Derived sections override this to add their own checks; the base checks only
            // required keys.
            return CheckIndispensableKeys(ref errorItem);
        }

        /// <summary>
        /// リストの各文字列の妥当性(重複・形式・必須)を判定
        /// </summary>
        /// <param name="property">対象プロパティ情報</param>
        /// <param name="checkList">対象値</param>
        /// <returns></returns>
        public int CheckAllListString(PropertyInfo property, List<string> checkList)
        {
            // Returns 0 if every item passes, otherwise the 1-based position of the first bad
            // item. Nothing is stored.
            var checkErrorKey = 0;
            var index = 0;

            if (property.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
            {
                // 判定用の文字リストを用意
                var tmpWork = new List<string>();

                foreach (var item in checkList)
                {
                    ++index;
                    // Empty items are not added to the duplicate set; they are rejected by the
                    // required check below instead.
                    if (!string.IsNullOrEmpty(item))
                    {
                        // 重複しているものを排除
                        if(tmpWork.Contains(item))
                        {
                            checkErrorKey = index;
                            break;
                        }
                        tmpWork.Add(item);
                    }
                    // Example: ["a","a"] fails at position 2 as a duplicate, and ["a","","b"]
                    // fails at position 2 because the item is empty.
                    var result = CheckString(property, item);
                    if (result != ConfigurationControlBase.ParseIniFileError.Normal)
                    {
                        checkErrorKey = index;
                        break;
                    }

                    // 必須
                    if (string.IsNullOrEmpty(item))
                    {
                        // Empty items fail only after the duplicate and format checks, so an item
                        // failing several rules reports the same position.
                        checkErrorKey = index;
                        break;
                    }
                }
             }
            return checkErrorKey;
        }

        /// <summary>
        /// Handles both the plain key and the encrypted "item.ext" key of a cipher property; the
        /// stored value is always the decrypted text.
        /// </summary>
        public ConfigurationControlBase.ParseIniFileError CheckAndSetCipherKey(string key, string value, string ext, bool doDuplicationCheck = false)
            {
                 // A property that already holds a value means the key, in either form, was set
                 // before in this load.
                 if (!string.IsNullOrEmpty((string)KeyPropertyTable[key].GetValue(this, null)))
                 {
                     // An empty value on an already-set property clears it to null and returns
                     // Normal.
                     if (value == string.Empty)
                     {
                         // ＧＷ消去
                         KeyPropertyTable[key].SetValue(this, null);
                         return ConfigurationControlBase.ParseIniFileError.Normal;
                     }
                     else
                     {
                         // 重複指定時には重複エラーを上げる必要がある場合(本指定は値が入っていた場合でも同じ値が入ってくることを前提に特にエラーにはしない)
                         if (doDuplicationCheck)
                         {
                             // With duplicate checking on, as CheckAndSetIniKey calls it, a second
                             // non-empty value for either form is rejected. With it off, the new
                             // value replaces the old.
                             return ConfigurationControlBase.ParseIniFileError.SyntaxErrorDuplicatedKeyDefinition;
                         }
                     }
                 }
                 // Only the "item.ext" form is decrypted. The plain form is stored as written, and
                 // OutputIniKey later writes it back encrypted under "item.ext".
                 if (key.EndsWith(ext, StringComparison.Ordinal))
                 {
                     var cipher = new CipherString();
                     var cipherKeyAttribute = (CipherKeyAttribute)Attribute.GetCustomAttribute(KeyPropertyTable[key], typeof(CipherKeyAttribute));
                     try
                     {
                         // Any failure while loading or decrypting with the attribute's CryptKey
                         // is reported as an invalid key.
                         cipher.Load(value, cipherKeyAttribute.CryptKey);
                         value = cipher.DecryptString(cipher.CryptoString, cipherKeyAttribute.CryptKey);
                     }
                     catch
                     {
                        return ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                     }
                 }
                 // Length, pattern and type rules are applied to the decrypted text, not to the
                 // encrypted text.
                 return CheckAndSetTempValue(KeyPropertyTable[key], value);
             }

             /// <summary>
             /// Handles both forms of a hash property: plain text is hashed before storing, while
             /// "item.ext" is taken as an already hashed value and stored directly.
             /// </summary>
             public ConfigurationControlBase.ParseIniFileError CheckAndSetHashKey(string key, string value, string ext, bool doDuplicationCheck = false)
             {
                var error = ConfigurationControlBase.ParseIniFileError.Normal;
                // The same clearing and duplicate rules as CheckAndSetCipherKey apply, based on
                // whether the property already holds a value.
                if (!string.IsNullOrEmpty((string)KeyPropertyTable[key].GetValue(this, null)))
                {
                     if (value == string.Empty)
                     {
                         // ＧＷ消去
                         KeyPropertyTable[key].SetValue(this, null);
                        return error;
                    }
                     else
                     {
                         // 重複指定時には重複エラーを上げる必要がある場合(本指定は値が入っていた場合でも同じ値が入ってくることを前提に特にエラーにはしない)
                         if (doDuplicationCheck)
                         {
                            error=ConfigurationControlBase.ParseIniFileError.SyntaxErrorDuplicatedKeyDefinition;
                            return error;
                         }
                     }
                 }

                // For the plain form, the text is first checked and stored as typed, so its length
                // and pattern rules apply to the plain text.
                if (!key.EndsWith(ext, StringComparison.Ordinal))
                {
                    error = CheckAndSetTempValue(KeyPropertyTable[key], value);
                    if (error != ConfigurationControlBase.ParseIniFileError.Normal)
                    {
                        return error;
                    }

                    // 値の登録
                    var passwordHash = new PasswordHash();
                    // PasswordHash turns the plain text into its portable hash form, which
                    // replaces the value to be stored.
                    passwordHash.Create(value);
                    value = passwordHash.GetPortableString();
                }
                // Both paths store through CheckAndSetTempValue, so the hash string must also pass
                // the property's length and pattern rules, or an error is returned after the plain
                // text was already stored.
                error=CheckAndSetTempValue(KeyPropertyTable[key], value);
                return error;
            }


    }

}

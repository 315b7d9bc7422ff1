/*
 * Loads an INI-style settings file into section objects held in the properties of a derived class,
 * and writes those objects back out as INI text. The constructor uses reflection to map each
 * SectionNameAttribute name to its property. GetFile (strict) and GetFileForMdt (lenient) first
 * replace every attributed section with a fresh instance, then scan the lines in order, sending
 * each key=value to the open section or sub-section. SetFile rebuilds the file from
 * _orgIniFileLines, which the last read stored, and fills it with current values. _outputNewFile
 * and the FileLastError properties carry state from a read to later calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Umbrella.Common.Log;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    /// Configuration情報 （setting.ini）格納里ス
    /// </summary>
    [Serializable]
    public class ConfigurationControlBase
    {
        //-------------------------------------------------------------
        // Attributes
        //-------------------------------------------------------------

        /// <summary>
        /// a set of lines of setting.ini
        /// </summary>
        private string[] _orgIniFileLines = new string[] { string.Empty };

        /// <summary>
        /// Returns the stored array itself, not a copy. It holds the raw lines of the last read, or
        /// a single empty string before any read and after a FileNotFound.
        /// </summary>
        public string[] IniFileLines
        {
            get { return _orgIniFileLines; }
        }

        /// <summary>
        /// Return sectionName - Object Map
        /// [sectionName, Object]
        /// </summary>
        private readonly Dictionary<string, PropertyInfo> _sectionPropertyTable = new Dictionary<string, PropertyInfo>();

        /// <summary>
        /// Set only when a read or write fails. Code here never clears it, so after a later success
        /// it still holds the earlier failure.
        /// </summary>
        public ParseIniFileError FileLastError { get; set; }

        /// <summary>
        /// read/write setting.ini がOnになっている場合、新設settingのみ存在しているsetting.iniを出力するかのFlag。
        /// </summary>
        private bool _outputNewFile;

        /// <summary>
        /// Holds the offending raw line for syntax errors. For MissingIndispensableKeyDefinition it
        /// holds "section|key" instead, which GetFileWithErrorCode splits apart again.
        /// </summary>
        public string FileLastErrorItem { get; set; }

        //-------------------------------------------------------------
        // Methods
        //-------------------------------------------------------------
        public ConfigurationControlBase()
        {
            // Stays true until a read finishes with Normal. While it is true, SetFile also calls
            // AppendOutputNew, and AppendSections defers pseudo-list sections to it.
            _outputNewFile = true;
            // Runs in the base constructor, but GetType() returns the runtime (derived) type, so
            // the attributed properties declared by subclasses are found.
            MakeSectionInfo();
        }

        private void MakeSectionInfo()
        {
            var baseType = GetType();
            var proplist = baseType.GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            foreach (var property in proplist)
            {
                // Only properties that carry SectionNameAttribute become sections. Every other
                // property is ignored by reading and writing.
                var atr = (SectionNameAttribute) Attribute.GetCustomAttribute(property, typeof(SectionNameAttribute));
                if (atr != null)
                {
                    // The attribute Name becomes a case-sensitive key, so a header such as [Foo]
                    // must match it exactly. Dictionary.Add throws if two properties declare the
                    // same name.
                    _sectionPropertyTable.Add(atr.Name,
                        baseType.GetProperty(property.Name,
                            BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public));
                }
            }
        }

        /// <summary>
        /// Returns the live object currently held by the section property, or null for an unknown
        /// name. Values that readers set on it are therefore visible through the property.
        /// </summary>
        private ConfigurationSectionBase GetSectionInstance(string section)
        {
            ConfigurationSectionBase result = null;
            if (_sectionPropertyTable.ContainsKey(section))
            {
                var property = _sectionPropertyTable[section];
                if (property != null)
                {
                    result = (ConfigurationSectionBase) property.GetValue(this, null);
                }
            }

            return result;
        }

        private ConfigurationSectionBase CreateSectionListInstance(string section)
        {
            ConfigurationSectionBase result = null;
            if (_sectionPropertyTable.ContainsKey(section))
            {
                var property = _sectionPropertyTable[section];
                if (property != null)
                {
                    // Takes T from List<T> and builds it with its parameterless constructor. The
                    // new element is not added to the list here; the readers add it through the
                    // reflected Add call.
                    result = (ConfigurationSectionBase) Activator.CreateInstance(property.PropertyType
                        .GetGenericArguments()[0]);
                }
            }

            return result;
        }

        /// <summary>
        /// Yields the element at index, or null once index reaches Count. SetFile and
        /// AppendSections loop cnt = 0, 1, 2 … until null. With two elements, indices 0 and 1
        /// return them and 2 ends the loop.
        /// </summary>
        private ConfigurationSectionBase GetSectionListInstance(string section, int index)
        {
            ConfigurationSectionBase result = null;
            if (_sectionPropertyTable.ContainsKey(section) == true &&
                _sectionPropertyTable[section] != null &&
                index >= 0)
            {
                var listObj = (IList) _sectionPropertyTable[section].GetValue(this, null);
                if (listObj.Count > index)
                {
                    result = (ConfigurationSectionBase) listObj[index];
                }
            }

            return result;
        }

        /// <summary>
        /// 指定された Section の Checkを行ない、
        /// Resultを返却する
        /// </summary>
        /// <param name="sectionObj">Check 対象Objects</param>
        /// <param name="errorItem">Check時のError対象項目名を格納する</param>
        /// <param name="sectionName">SectionName（Error output時の表記に使用する）</param>
        /// <returns></returns>
        private Tuple<bool, ParseIniFileError> CheckSectionSetting(ConfigurationSectionBase sectionObj,
            string errorItem, string sectionName)
        {
            ParseIniFileError error;
            // The section object may fill errorItem through the ref. That value stays local to
            // this method and reaches callers only through FileLastErrorItem.
            if ((error = sectionObj.CheckSectionSetting(ref errorItem)) != ParseIniFileError.Normal)
            {
                if (error == ParseIniFileError.MissingIndispensableKeyDefinition)
                {
                    // For a missing required key the item is "section|key". For example, section
                    // General with missing key host gives "General|host", which
                    // GetFileWithErrorCode turns into two list entries.
                    FileLastErrorItem = sectionName + "|" + errorItem;
                    return new Tuple<bool, ParseIniFileError>(false, error);
                }

                FileLastErrorItem = errorItem;
                return new Tuple<bool, ParseIniFileError>(false, error);
            }

            // Success returns (true, Normal), so callers test only Item1 and take Item2 just when
            // it is false.
            return new Tuple<bool, ParseIniFileError>(true, error);
        }

        public bool IsSectionList(string section)
        {
            var ret = false;
            if (_sectionPropertyTable.ContainsKey(section))
            {
                var property = _sectionPropertyTable[section];
                if (property != null)
                {
                    var type = property.PropertyType;
                    // Only a closed List<T> counts as a list section. Any other property type,
                    // including other collections, is handled as a single section instance.
                    if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        ret = true;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Unknown names and properties without the attribute report false. AppendSections uses the
        /// result to decide whether a section missing from the file is written.
        /// </summary>
        public bool IsSecretSection(string section)
        {
            if (_sectionPropertyTable.ContainsKey(section))
            {
                var property = _sectionPropertyTable[section];
                if (property != null)
                {
                    var atr = (SectionNameAttribute) Attribute.GetCustomAttribute(property,
                        typeof(SectionNameAttribute));
                    if (atr != null)
                    {
                        return atr.IsSecret;
                    }
                }
            }

            return false;
        }

        public bool NeedOutputSection(string section)
        {
            // List and pseudo-list sections never qualify. For other names the section object
            // decides.
            if (IsSectionList(section) || HasPseudoListSection(section))
                return false;
            var sectionObj = GetSectionInstance(section);
            return sectionObj.NeedOutputSection();
        }

        /// <summary>
        /// Reads the attribute's HasPseudoList flag. Such sections are written whole at their
        /// header in SetFile, and AppendCurrentSection skips them.
        /// </summary>
        public bool HasPseudoListSection(string section)
        {
            if (_sectionPropertyTable.ContainsKey(section))
            {
                var property = _sectionPropertyTable[section];
                if (property != null)
                {
                    var atr = (SectionNameAttribute) Attribute.GetCustomAttribute(property,
                        typeof(SectionNameAttribute));
                    if (atr != null)
                    {
                        return atr.HasPseudoList;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sectionを初期化する
        /// ・SectionType.List 型なら Instanceを生成して Listを clearする
        /// ・上記以外なら、Properties を全検索し、Sectionに属す属性がListなら Listを
        /// </summary>
        private void RenewSections()
        {
            // Called before each read so that values from an earlier read do not survive. Sections
            // absent from the file keep the defaults of their new instances.
            var proplist = GetType().GetProperties(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
            foreach (var property in proplist)
            {
                var atr = (SectionNameAttribute) Attribute.GetCustomAttribute(property, typeof(SectionNameAttribute));
                if (atr != null)
                {
                    var type = GetType().GetProperty(property.Name,
                        BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public)?.PropertyType;
                    if (type != null)
                    {
                        // Requires a parameterless constructor on the property type, and the
                        // SetProperty call below requires a setter. The previous section object,
                        // with its values, is replaced.
                        var instance = Activator.CreateInstance(type);
                        GetType().InvokeMember(property.Name,
                            BindingFlags.SetProperty | BindingFlags.NonPublic | BindingFlags.Instance |
                            BindingFlags.Public, null, this, new object[] {instance});

                        // The new list property is emptied, so every list section starts with zero
                        // elements and each header in the file adds one.
                        if (type.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            var mi = property.PropertyType.GetMethod("Clear");
                            if (mi != null)
                            {
                                mi.Invoke(instance, null);
                            }
                        }
                        else
                        {
                            // For a single section, every List<T> property of the new instance is
                            // emptied as well, so nested sub-section lists start empty too.
                            var listPropertyInfo = property.PropertyType.GetProperties(BindingFlags.NonPublic |
                                BindingFlags.Instance | BindingFlags.Public);
                            foreach (var listProperty in listPropertyInfo)
                            {
                                if (listProperty.PropertyType.IsGenericType &&
                                    listProperty.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                                {
                                    var listInstance = listProperty.GetValue(instance, null);
                                    var mi = listProperty.PropertyType.GetMethod("Clear");
                                    if (mi != null)
                                    {
                                        mi.Invoke(listInstance, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the int from the read into an error code plus detail strings. The base readers
        /// return only 0 or -1, so a failure is described by FileLastError, not by the returned
        /// number.
        /// </summary>
        public Tuple<ParseIniFileError, List<string>> GetFileWithErrorCode(string iniPath, bool forMdt = false)
        {
            var result = GetFileWithModifiedSection(iniPath, forMdt);

            // 0 equals (int)Normal. The NormalModified branch matches a return value of 11.
            if (result == (int) ParseIniFileError.Normal)
                return new Tuple<ParseIniFileError, List<string>>(ParseIniFileError.Normal, new List<string>());
            else if (result == (int) ParseIniFileError.NormalModified)
                return new Tuple<ParseIniFileError, List<string>>(ParseIniFileError.NormalModified, new List<string>());
            else
            {
                // The detail list is placed in the tuple before it is filled. Entries added in the
                // switch still appear in the returned value, because the tuple holds the same list
                // object.
                var errorSectionKeyInfo = new List<string>();
                var fileLastErrorInfo =
                    new Tuple<ParseIniFileError, List<string>>(FileLastError, errorSectionKeyInfo);

                switch (FileLastError)
                {
                    case ParseIniFileError.SyntaxErrorInvalidSectionDefinition:
                        errorSectionKeyInfo.Add(FileLastErrorItem);
                        break;
                    case ParseIniFileError.SyntaxErrorDuplicatedSection:
                        errorSectionKeyInfo.Add(FileLastErrorItem);
                        break;
                    case ParseIniFileError.SyntaxErrorInvalidKeyDefinition:
                        errorSectionKeyInfo.Add(FileLastErrorItem);
                        break;
                    case ParseIniFileError.SyntaxErrorDuplicatedKeyDefinition:
                        errorSectionKeyInfo.Add(FileLastErrorItem);
                        break;
                    case ParseIniFileError.SameContentOfSection:
                        errorSectionKeyInfo.Add(FileLastErrorItem);
                        break;
                    case ParseIniFileError.MissingIndispensableKeyDefinition:
                        // Splits "section|key" into a section entry and a key entry, in that
                        // order.
                        var tmp = FileLastErrorItem.Split('|');
                        errorSectionKeyInfo.Add(tmp[0]);
                        errorSectionKeyInfo.Add(tmp[1]);
                        break;
                    // These codes carry no line or item, so the detail list stays empty.
                    case ParseIniFileError.FileNotFound:
                        break;
                    case ParseIniFileError.FileIoError:
                        break;
                    case ParseIniFileError.RangeStartLargerValueThanRangeEnd:
                        break;
                    case ParseIniFileError.SnmpV3WellKnownSimpleDesKeyError:
                        break;
                }

                return fileLastErrorInfo;
            }
        }

        /// <summary>
        /// Setting.ini ファイルに記述されている全ての Sectionリストを Clearし、
        /// ファイルを再読込し、属性オブジェクトに格納する
        /// </summary>
        /// <param name="pathAndFileName">不処Setting.iniのPath + 名称</ param>
        /// <returns>0：正常終了　-1：Error</returns>
        public virtual int GetFile(string pathAndFileName = null)
        {
            // The default is setting.ini relative to the current working directory.
            var iniPath = pathAndFileName ?? ".\\setting.ini";
            var returnCode = 0;
            var result = ParseIniFileError.Normal;
            // Matches a bracketed header after optional spaces or tabs. The trailing .* keeps text
            // after ']' in the match, so "  [Net] x" becomes "Net x" once the brackets are removed
            // and the string is trimmed, and that name fails the table lookup.
            var invalidKeyDefineRegEx = new Regex(@"^[ \t]*\[.+\].*");
            // The same shape with angle brackets marks a sub-section header inside the current
            // section.
            var invalidSectionDefineRegEx = new Regex(@"^[ \t]*<.+>.*");
            var emptyLineRegEx = new Regex(@"^[ \t]*$");
            // A line whose first non-blank character is ';' or '#' is a comment and is skipped.
            var commentLineRegEx = new Regex(@"^[ \t]*[;#]");
            var sectionName = string.Empty;
            var subSectionName = string.Empty;
            ConfigurationSectionBase sectionInstance = null;
            ConfigurationSectionBase subSectionInstance = null;
            // Records names of non-list sections already seen, so that a second header with the
            // same name is reported as a duplicate.
            var sectionNameOfSectionProperty = new HashSet<string>();
            var keyOfSectionProperty = new HashSet<string>();
            // When the file is missing, RenewSections is skipped, so the section objects keep
            // their current values. The stored lines reset to one empty string, so SetFile builds
            // the file from the objects alone.
            if (File.Exists(iniPath) == false)
            {
                result = ParseIniFileError.FileNotFound;
                _orgIniFileLines = new string[1];
                _orgIniFileLines[0] = string.Empty;
            }
            else
            {
                RenewSections();
                try
                {
                    // Any exception from reading, or from the parsing and reflection calls below,
                    // ends in the catch as FileIoError. FileLastErrorItem is not updated in that
                    // case.
                    _orgIniFileLines = File.ReadAllLines(iniPath);
                    // An empty file returns here and skips the shared tail. FileLastError is
                    // therefore set directly, and _outputNewFile is left unchanged.
                    if (_orgIniFileLines.Length == 0)
                    {
                        result = ParseIniFileError.SyntaxErrorInvalidSectionDefinition;
                        FileLastError = result;
                        FileLastErrorItem = "DeviceTarget";
                        returnCode = -1;
                        return returnCode;
                    }

                    foreach (var oneLine in _orgIniFileLines)
                    {
                        // The blank and comment checks come first, so a line like "  ;[x]" is
                        // treated as a comment rather than as a header.
                        var m = emptyLineRegEx.Match(oneLine);
                        if (m.Success)
                        {
                            continue;
                        }

                        m = commentLineRegEx.Match(oneLine);
                        if (m.Success)
                        {
                            continue;
                        }

                        m = invalidKeyDefineRegEx.Match(oneLine);
                        if (m.Success == true)
                        {
                            var secLine = m.Value.Replace("[", string.Empty).Replace("]", string.Empty);
                            secLine = secLine.Trim();
                            // The bracket-stripped and trimmed name must be a registered section.
                            // Otherwise the whole raw line is reported.
                            if (!_sectionPropertyTable.ContainsKey(secLine))
                            {
                                result = ParseIniFileError.SyntaxErrorInvalidSectionDefinition;
                                FileLastErrorItem = oneLine;
                                break;
                            }

                            // Only single sections are tested for duplicates. A list section may
                            // repeat, and each repetition adds one element.
                            if (IsSectionList(secLine) == false)
                            {
                                if (sectionNameOfSectionProperty.Add(secLine) == false)
                                {
                                    result = ParseIniFileError.SyntaxErrorDuplicatedSection;
                                    FileLastErrorItem = oneLine;
                                    break;
                                }
                            }

                            // Before switching sections, the previous section is checked for
                            // required keys, followed by its open sub-section. Without this, a
                            // section that is not the last one in the file would never be
                            // validated.
                            if (sectionName != string.Empty)
                            {
                                if (sectionInstance != null)
                                {
                                    var errorItem = string.Empty;
                                    var resultOfSectionSetting = CheckSectionSetting(
                                        sectionInstance, errorItem, sectionName);
                                    if (resultOfSectionSetting.Item1 == false)
                                    {
                                        result = resultOfSectionSetting.Item2;
                                        break;
                                    }
                                }

                                if (subSectionInstance != null)
                                {
                                    var errorItem = string.Empty;
                                    var resultOfSubSectionSetting = CheckSectionSetting(
                                        subSectionInstance, errorItem, subSectionName);
                                    if (resultOfSubSectionSetting.Item1 == false)
                                    {
                                        result = resultOfSubSectionSetting.Item2;
                                        break;
                                    }

                                    // The sub-section is closed so that keys after the new header
                                    // go to the new section, not to the old sub-section.
                                    subSectionName = string.Empty;
                                    subSectionInstance = null;
                                }
                            }

                            sectionName = secLine;
                            keyOfSectionProperty.Clear();

                            if (IsSectionList(secLine) == false)
                            {
                                sectionInstance = GetSectionInstance(secLine);
                            }
                            else
                            {
                                // For a list section, a new element is created and appended to the
                                // property's list through the reflected Add. Keys that follow are
                                // written into this element. For example, two [Item] headers leave
                                // the list with two elements.
                                sectionInstance = CreateSectionListInstance(secLine);
                                var property = _sectionPropertyTable[secLine];
                                var propertyListObject = property.GetValue(this, null);
                                var methodInfo = property.PropertyType.GetMethod("Add");
                                if (methodInfo != null)
                                {
                                    methodInfo.Invoke(propertyListObject, new object[] {sectionInstance});
                                }
                            }

                            continue;
                        }

                        // A key or sub-section line before the first header has no section to
                        // belong to.
                        if (sectionName == string.Empty)
                        {
                            /// Sectionの定義の前に変えデーフォールトが書かれていればError
                            result = ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                            FileLastErrorItem = oneLine;
                            break;
                        }

                        m = invalidSectionDefineRegEx.Match(oneLine);
                        if (m.Success == true)
                        {
                            var subSecLine = m.Value.Replace("<", string.Empty).Replace(">", string.Empty);
                            subSecLine = subSecLine.Trim();
                            // The sub-section name must be one the current section declares. These
                            // checks are skipped when sectionInstance is null.
                            if (sectionInstance != null && sectionInstance.IsSubSectionContained(subSecLine) == false)
                            {
                                result = ParseIniFileError.SyntaxErrorInvalidSectionDefinition;
                                FileLastErrorItem = oneLine;
                                break;
                            }

                            // keyOfSectionProperty is cleared at each section header, so a non-list
                            // sub-section name counts as a duplicate only within one section.
                            if (sectionInstance != null && sectionInstance.IsSubSectionList(subSecLine) == false &&
                                keyOfSectionProperty.Add(subSecLine) == false)
                            {
                                result = ParseIniFileError.SyntaxErrorDuplicatedSection;
                                FileLastErrorItem = oneLine;
                                break;
                            }

                            // A new sub-section header closes the previous one, so its required
                            // keys are checked here.
                            if (subSectionName != string.Empty)
                            {
                                var errorItem = string.Empty;
                                var resultOfSectionSetting = CheckSectionSetting(
                                    subSectionInstance, errorItem, subSectionName);
                                if (resultOfSectionSetting.Item1 == false)
                                {
                                    result = resultOfSectionSetting.Item2;
                                    break;
                                }
                            }

                            subSectionName = subSecLine;

                            if (sectionInstance != null && sectionInstance.IsSubSectionList(subSecLine) == false)
                            {
                                subSectionInstance = sectionInstance.GetSubSectionInstance(subSecLine);
                            }
                            else if (sectionInstance != null)
                            {
                                // A list sub-section gets a new element appended to the parent's
                                // list property, mirroring list sections at top level.
                                subSectionInstance = sectionInstance.CreateSubSectionListInstance(subSecLine);
                                var property = sectionInstance.GetSubSectionProperty(subSecLine);
                                var propertyListObject = property.GetValue(sectionInstance, null);
                                var methodInfo = property.PropertyType.GetMethod("Add");
                                if (methodInfo != null)
                                {
                                    methodInfo.Invoke(propertyListObject, new object[] {subSectionInstance});
                                }
                            }

                            continue;
                        }


                        // Splits at the first '=' only, so values may contain '='. For example,
                        // "url=a=b" gives key "url" and value "a=b". A line with no '=' gives one
                        // part and is an error.
                        var oneLineSplit = oneLine.Split("=".ToCharArray(), 2);
                        if (oneLineSplit.Length == 1)
                        {
                            result = ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                            FileLastErrorItem = oneLine;
                            break;
                        }

                        // Keys are trimmed and lowercased before validation and storage. The value
                        // text is passed on untrimmed.
                        oneLineSplit[0] = oneLineSplit[0].Trim().ToLowerInvariant();

                        ConfigurationSectionBase targetSection;
                        // While a sub-section is open, its keys go to it. Otherwise they go to the
                        // section.
                        if (!string.IsNullOrEmpty(subSectionName))
                        {
                            targetSection = subSectionInstance;
                        }
                        else
                        {
                            targetSection = sectionInstance;
                        }

                        if (targetSection != null)
                        {
                            if (targetSection.IsKeyValid(oneLineSplit[0]) == false)
                            {
                                result = ParseIniFileError.SyntaxErrorInvalidKeyDefinition;
                                FileLastErrorItem = oneLine;
                                break;
                            }

                            // The section's own conversion or validation result becomes the parse
                            // result. Any non-Normal value stops the scan below with this line as
                            // the item. When targetSection is null, the line is skipped.
                            result = targetSection.SetKeyValue(oneLineSplit[0], oneLineSplit[1]);
                        }

                        if (result != ParseIniFileError.Normal)
                        {
                            FileLastErrorItem = oneLine;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    result = ParseIniFileError.FileIoError;
                }

                // The last section and sub-section have no following header to trigger their
                // required-key check, so it runs here. The section is checked first, then the
                // sub-section.
                if (result == ParseIniFileError.Normal)
                {
                    /// 最後に指定ている Sectionの必須項冿チェック
                    /// 　文ー読込が完了した際に判定しているので、
                    if (sectionInstance != null)
                    {
                        var errorItem = string.Empty;
                        var resultOfSetting = CheckSectionSetting(sectionInstance, errorItem, sectionName);
                        if (resultOfSetting.Item1 == false)
                        {
                            result = resultOfSetting.Item2;
                        }
                    }

                    if (result == ParseIniFileError.Normal && subSectionName != string.Empty)
                    {
                        var errorItem = string.Empty;
                        var resultOfSetting = CheckSectionSetting(subSectionInstance, errorItem, subSectionName);
                        if (resultOfSetting.Item1 == false)
                        {
                            result = resultOfSetting.Item2;
                        }
                    }
                }
            }

            if (result != ParseIniFileError.Normal)
            {
                FileLastError = result;
                returnCode = -1;
            }
            else
            {
                // Only a read that ends with Normal clears the flag. From then on, SetFile treats
                // the file as existing and does not run AppendOutputNew.
                _outputNewFile = false;
            }

            return returnCode;
        }

        /// <summary>
        /// Setting.ini ファイルに記述されている全ての Sectionリストを Clearし、
        /// ファイルを再読込し、属性オブジェクトに格納する
        /// </summary>
        /// <param name="pathAndFileName">Setting.ini のフルパス（未指定時は .\setting.ini）</param>
        /// <param name="forMdt">MDT用INIの連動処理の場合は true</param>
        /// <returns>0: 正常終了，-1: Error</returns>
        public virtual int GetFileWithModifiedSection(string pathAndFileName = null, bool forMdt = false)
        {
            // Chooses the strict parser, or the lenient one when forMdt is true.
            if (forMdt == false)
            {
                return GetFile(pathAndFileName);
            }
            return GetFileForMdt(pathAndFileName);
        }

        /// <summary>
        /// Same scan as GetFile, but lenient. Unknown or duplicate headers, stray lines, keys
        /// without '=' and invalid keys are skipped instead of failing. Required keys are not
        /// checked, and SetKeyValue results are ignored. Only a missing file, an empty file or an
        /// exception yields -1.
        /// </summary>
        public virtual int GetFileForMdt(string pathAndFileName = null)
        {
            var iniPath = pathAndFileName ?? ".\\setting.ini";
            var returnCode = 0;
            var result = ParseIniFileError.Normal;
            var invalidKeyDefineRegEx = new Regex(@"^[ \t]*\[.+\].*");
            var invalidSectionDefineRegEx = new Regex(@"^[ \t]*<.+>.*");
            var emptyLineRegEx = new Regex(@"^[ \t]*$");
            var commentLineRegEx = new Regex(@"^[ \t]*[;#]");
            var sectionName = string.Empty;
            var subSectionName = string.Empty;
            ConfigurationSectionBase sectionInstance = null;
            ConfigurationSectionBase subSectionInstance = null;
            var sectionNameOfSectionProperty = new HashSet<string>();
            var keyOfSectionProperty = new HashSet<string>();
            // While true, key=value lines are ignored. It is set by a rejected section or
            // sub-section header, or by a line before any section. An accepted header clears it.
            var forTypeKey = false;
            if (File.Exists(iniPath) == false)
            {
                result = ParseIniFileError.FileNotFound;
                _orgIniFileLines = new string[1];
                _orgIniFileLines[0] = string.Empty;
            }
            else
            {
                RenewSections();
                try
                {
                    _orgIniFileLines = File.ReadAllLines(iniPath);
                    if (_orgIniFileLines.Length == 0)
                    {
                        result = ParseIniFileError.SyntaxErrorInvalidSectionDefinition;
                        FileLastError = result;
                        FileLastErrorItem = "DeviceTarget";
                        returnCode = -1;
                        return returnCode;
                    }

                    foreach (var oneLine in _orgIniFileLines)
                    {
                        var m = emptyLineRegEx.Match(oneLine);
                        if (m.Success)
                        {
                            continue;
                        }

                        m = commentLineRegEx.Match(oneLine);
                        if (m.Success)
                        {
                            continue;
                        }

                        m = invalidKeyDefineRegEx.Match(oneLine);
                        if (m.Success == true)
                        {
                            var secLine = m.Value.Replace("[", string.Empty).Replace("]", string.Empty);
                            secLine = secLine.Trim();

                            // For example, "[Unknown]" sets the flag. Its keys are dropped until
                            // the next accepted header, and sectionName and sectionInstance keep
                            // their previous values meanwhile.
                            if (!_sectionPropertyTable.ContainsKey(secLine))
                            {
                                forTypeKey = true;
                            }
                            else if (IsSectionList(secLine) == false && sectionNameOfSectionProperty.Add(secLine) == false)
                            {
                                forTypeKey = true;
                            }
                            else
                            {
                                sectionName = secLine;
                                keyOfSectionProperty.Clear();

                                if (IsSectionList(secLine) == false)
                                {
                                    sectionInstance = GetSectionInstance(secLine);
                                }
                                else
                                {
                                    sectionInstance = CreateSectionListInstance(secLine);
                                    var property = _sectionPropertyTable[secLine];
                                    var propertyListObject = property.GetValue(this, null);
                                    var methodInfo = property.PropertyType.GetMethod("Add");
                                    if (methodInfo != null)
                                    {
                                        methodInfo.Invoke(propertyListObject, new object[] {sectionInstance});
                                    }
                                }

                                forTypeKey = false;
                                // Every accepted section header closes any open sub-section.
                                subSectionInstance = null;
                                subSectionName = string.Empty;
                            }

                            continue;
                        }

                        /// Sectionの定義の前に変えデーフォールトが書かれていればError
                        if (sectionName == string.Empty)
                        {
                            // Before the first section, every non-header line is skipped,
                            // including sub-section headers.
                            forTypeKey = true;
                            continue;
                        }

                        m = invalidSectionDefineRegEx.Match(oneLine);
                        if (m.Success == true)
                        {
                            var subSecLine = m.Value.Replace("<", string.Empty).Replace(">", string.Empty);
                            subSecLine = subSecLine.Trim();

                            // A rejected sub-section header leaves subSectionName unchanged, but
                            // forTypeKey keeps its keys from being stored.
                            if (sectionInstance != null && sectionInstance.IsSubSectionContained(subSecLine) == false)
                            {
                                forTypeKey = true;
                            }
                            else if (sectionInstance != null && sectionInstance.IsSubSectionList(subSecLine) == false &&
                                     keyOfSectionProperty.Add(subSecLine) == false)
                            {
                                forTypeKey = true;
                            }
                            else
                            {
                                subSectionName = subSecLine;

                                if (sectionInstance != null && sectionInstance.IsSubSectionList(subSecLine) == false)
                                {
                                    subSectionInstance = sectionInstance.GetSubSectionInstance(subSecLine);
                                }
                                else if (sectionInstance != null)
                                {
                                    subSectionInstance = sectionInstance.CreateSubSectionListInstance(subSecLine);
                                    var property = sectionInstance.GetSubSectionProperty(subSecLine);
                                    var propertyListObject = property.GetValue(sectionInstance, null);
                                    var methodInfo = property.PropertyType.GetMethod("Add");
                                    if (methodInfo != null)
                                    {
                                        methodInfo.Invoke(propertyListObject, new object[] {subSectionInstance});
                                    }
                                }

                                forTypeKey = false;
                            }

                            continue;
                        }

                        // Lines under a rejected header are dropped here, before any splitting.
                        if (forTypeKey)
                            continue;
                        var oneLineSplit = oneLine.Split("=".ToCharArray(), 2);
                        if (oneLineSplit.Length == 1)
                        {
                            continue;
                        }

                        oneLineSplit[0] = oneLineSplit[0].Trim().ToLowerInvariant();

                        ConfigurationSectionBase targetSection;
                        if (!string.IsNullOrEmpty(subSectionName))
                        {
                            targetSection = subSectionInstance;
                        }
                        else
                        {
                            targetSection = sectionInstance;
                        }

                        if (targetSection != null)
                        {
                            if (targetSection.IsKeyValid(oneLineSplit[0]) == false)
                            {
                                continue;
                            }
                            // The return value is discarded, so a bad value leaves the key at
                            // whatever the section object holds and the scan continues.
                            targetSection.SetKeyValue(oneLineSplit[0], oneLineSplit[1]);
                        }
                    }
                }
                catch (Exception)
                {
                    result = ParseIniFileError.FileIoError;
                }
            }

            // A Normal result clears _outputNewFile even when lines were skipped.
            if (result != ParseIniFileError.Normal)
            {
                FileLastError = result;
                returnCode = -1;
            }
            else
            {
                _outputNewFile = false;
            }

            return returnCode;
        }

        /// <summary>
        /// 属性オブジェクトに格納されている値を、Ini形式の文字列にし、
        /// 指定された遭処Ini ファイルに書き込む
        /// </summary>
        /// <param name="pathAndFileName">フジル処Path + 名称</param>
        /// <returns></returns>
        public (int, string) SetFile(string pathAndFileName = null)
        {
            // Rebuilds the file in the order of the lines from the last read. Blank and comment
            // lines are kept, header lines of single sections are kept verbatim, and each key is
            // replaced by its current value. After the loop, sections and keys the file lacked are
            // appended.
            var iniPath = pathAndFileName ?? ".\\setting.ini";
            var returnCode = 0;
            var exceptionMessage = string.Empty;
            var result = ParseIniFileError.Normal;
            // Unlike the readers, this pattern has no trailing .*. The greedy .+ stops at the last
            // ']', so "[Net] ; c" yields "Net".
            var invalidKeyDefineRegEx = new Regex(@"^[ \t]*\[.+\]");
            var invalidSectionDefineRegEx = new Regex(@"^[ \t]*<.+>.*");
            var emptyLineRegEx = new Regex(@"^[ \t]*$");
            var commentLineRegEx = new Regex(@"^[ \t]*[;#]");
            var sectionName = string.Empty;
            var oldSection = string.Empty;
            ConfigurationSectionBase targetSectionObj = null;
            var sectionNameOfSectionProperty = new HashSet<string>();
            var keyOfSectionProperty = new HashSet<string>();
            var newIniFile = new List<string>();
            foreach (var oneLine in _orgIniFileLines)
            {
                var m = emptyLineRegEx.Match(oneLine);
                if (m.Success)
                {
                    newIniFile.Add(oneLine);
                    continue;
                }

                m = commentLineRegEx.Match(oneLine);
                if (m.Success)
                {
                    newIniFile.Add(oneLine);
                    continue;
                }

                m = invalidKeyDefineRegEx.Match(oneLine);
                if (m.Success == true)
                {
                    sectionName = m.Value.Replace("[", string.Empty).Replace("]", string.Empty);
                    sectionName = sectionName.Trim();

                    /// Currnt SectionにAppend処配Sectionのkey部分を出力する
                    if (oldSection != sectionName)
                    {
                        result = AppendCurrentSection(oldSection, ref keyOfSectionProperty, ref newIniFile);
                        if (result != ParseIniFileError.Normal)
                            break;
                    }

                    /// 新Setting中に記載されているSectionを記録する
                    targetSectionObj = null;
                    // Only the first header with a given name is handled. A repeated header finds
                    // the name already present, leaves targetSectionObj null, and its header and
                    // keys are dropped from the output.
                    if (sectionNameOfSectionProperty.Add(sectionName))
                    {
                        if (IsSectionList(sectionName) == false)
                        {
                            if (HasPseudoListSection(sectionName))
                            {
                                // A pseudo-list section is written whole from its object here.
                                // targetSectionObj is reset to null so its original header and key
                                // lines are not copied again.
                                targetSectionObj = GetSectionInstance(sectionName);
                                newIniFile.Add("[" + sectionName + "]");
                                var sectionApendedNewIniFile = targetSectionObj.OutputIniKeySection();
                                newIniFile.AddRange(sectionApendedNewIniFile);
                                targetSectionObj = null;
                            }
                            else
                            {
                                // A single section keeps its instance, so its original header is
                                // copied below and its keys are rewritten one by one.
                                targetSectionObj = GetSectionInstance(sectionName);
                            }
                        }
                        else
                        {
                            // Every list element is written as its own [name] block. For example,
                            // with three elements and two [Item] headers in the file, the first
                            // header produces three blocks and the second produces nothing.
                            var cnt = 0;
                            while ((targetSectionObj = GetSectionListInstance(sectionName, cnt++)) != null)
                            {
                                newIniFile.Add("[" + sectionName + "]");
                                var sectionApendedNewIniFile = targetSectionObj.OutputIniKeySection();
                                newIniFile.AddRange(sectionApendedNewIniFile);
                            }
                        }
                    }

                    // The loop above always ends with null, so only a single section's header line
                    // is copied verbatim.
                    if (targetSectionObj != null)
                    {
                        newIniFile.Add(oneLine);
                    }

                    oldSection = sectionName;
                    // Keys are tracked per section, so the same key may be written again under the
                    // next header.
                    keyOfSectionProperty.Clear();
                    continue;
                }

                m = invalidSectionDefineRegEx.Match(oneLine);
                if (m.Success == true)
                {
                    // Sub-section header lines are not copied to the output, and the written-key
                    // set is reset.
                    keyOfSectionProperty.Clear();
                    continue;
                }

                // Splits on every '='. Only the first part, trimmed and lowercased, is used, as
                // the key name.
                var oneLineSplit = oneLine.Split(new[] {'='});
                oneLineSplit[0] = oneLineSplit[0].Trim().ToLowerInvariant();
                // The first occurrence of a valid key in a section emits its current value.
                // Repeats, unknown keys and keys under a dropped header are omitted. Every key
                // name is recorded, valid or not.
                if (keyOfSectionProperty.Add(oneLineSplit[0]) && targetSectionObj != null &&
                    targetSectionObj.IsKeyValid(oneLineSplit[0]))
                {
                    var newIniLines = targetSectionObj.OutputSectionKeys(oneLineSplit[0]);
                    newIniFile.AddRange(newIniLines);
                }
            }

            // Appends the missing keys of the last section, since no following header triggers
            // that step.
            if (result == ParseIniFileError.Normal && oldSection == sectionName)
            {
                result = AppendCurrentSection(oldSection, ref keyOfSectionProperty, ref newIniFile);
            }

            if (result == ParseIniFileError.Normal)
            {
                // Sections never named in the file are appended after the rebuilt content.
                result = AppendSections(ref newIniFile, sectionNameOfSectionProperty);
            }

            // Before any successful read, sections still unwritten get their new-file form as
            // well.
            if (result == ParseIniFileError.Normal && _outputNewFile)
            {
                result = AppendOutputNew(ref newIniFile, sectionNameOfSectionProperty);
            }

            if (result == ParseIniFileError.Normal)
            {
                try
                {
                    // UTF-8 without a byte-order mark.
                    Encoding utf8NonBom = new UTF8Encoding(false);
                    File.WriteAllLines(iniPath, newIniFile, utf8NonBom);
                }
                catch (Exception ex)
                {
                    // A write failure returns -1 with the exception text and leaves FileLastError
                    // untouched. Build failures instead set FileLastError and return an empty
                    // message.
                    returnCode = -1;
                    exceptionMessage = ex.Message;
                }
            }
            else
            {
                FileLastError = result;
                returnCode = -1;
            }

            return (returnCode, exceptionMessage);
        }

        /// <summary>
        /// 指定 Section の未出力の Key を、格納先 List に追加する
        /// ・List Section および Pseudo List Section は対象外
        /// </summary>
        /// <param name="currentSection">Append処理対象となるSection名</param>
        /// <param name="newIniFile">格納先 List str</param>
        /// <param name="hashKey">Output済Key HashSet str</param>
        /// <returns></returns>
        private ParseIniFileError AppendCurrentSection(string currentSection, ref HashSet<string> hashKey,
            ref List<string> newIniFile)
        {
            var result = ParseIniFileError.Normal;
            // List and pseudo-list sections are written whole at their header, so there is nothing
            // to append.
            if (IsSectionList(currentSection) || HasPseudoListSection(currentSection))
                return result;
            var targetSectionObj = GetSectionInstance(currentSection);
            if (targetSectionObj != null)
            {
                // The section receives the set of keys already written, so it can add only the
                // ones the file lacked.
                var appendLines = targetSectionObj.AppendSectionContents(hashKey, false);
                newIniFile.AddRange(appendLines);
            }

            return result;
        }

        private ParseIniFileError AppendSections(ref List<string> newIniFile, HashSet<string> hashSection)
        {
            var result = ParseIniFileError.Normal;
            // The names are copied into a list before iterating, so the set passed in can change
            // during the loop.
            var proper = new List<string>(_sectionPropertyTable.Keys);
            foreach (var key in proper)
            {
                // Add returns false for names already written. This call also marks a new name as
                // written, and the same set is used afterwards by AppendOutputNew.
                if (hashSection.Add(key))
                {
                    // Non-secret sections are always appended. Secret ones are appended only when
                    // NeedOutputSection agrees.
                    if (IsSecretSection(key) == false || NeedOutputSection(key))
                    {
                        ConfigurationSectionBase targetSectionObj;
                        if (IsSectionList(key) == false)
                        {
                            targetSectionObj = GetSectionInstance(key);
                            if (targetSectionObj != null)
                            {
                                if (HasPseudoListSection(key) == false)
                                {
                                    newIniFile.Add("[" + key + "]");
                                    var newIniLines = targetSectionObj.OutputIniKeySection();
                                    newIniFile.AddRange(newIniLines);
                                }
                                else
                                {
                                    if (_outputNewFile == true)
                                    {
                                        // The name is removed from the set again, so
                                        // AppendOutputNew can handle this pseudo-list section
                                        // instead.
                                        hashSection.Remove(key);
                                    }
                                    else
                                    {
                                        if (HasPseudoListSection(key))
                                        {
                                            targetSectionObj = GetSectionInstance(key);
                                            newIniFile.Add("[" + key + "]");
                                            var newIniLines = targetSectionObj.OutputIniKeySection();
                                            newIniFile.AddRange(newIniLines);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Each list element gets its own [key] block. An empty list adds
                            // nothing.
                            var cnt = 0;
                            while ((targetSectionObj = GetSectionListInstance(key, cnt++)) != null)
                            {
                                newIniFile.Add("[" + key + "]");
                                var newIniLines = targetSectionObj.OutputIniKeySection();
                                newIniFile.AddRange(newIniLines);
                            }
                        }
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Handles only names still absent from the set: sections written neither from the file nor
        /// by AppendSections, such as secret sections without output and the deferred pseudo-list
        /// ones. A section is written only when it reports new items, in its new-file form. List
        /// sections are skipped.
        /// </summary>
        private ParseIniFileError AppendOutputNew(ref List<string> newIniFile, HashSet<string> hashSection)
        {
            var result = ParseIniFileError.Normal;
            var proper = new List<string>(_sectionPropertyTable.Keys);
            foreach (var key in proper)
            {
                if (hashSection.Add(key))
                {
                    if (IsSectionList(key) == false)
                    {
                        var targetSectionObj = GetSectionInstance(key);
                        if (targetSectionObj != null && targetSectionObj.HasOutputNewItem())
                        {
                            newIniFile.Add("[" + key + "]");
                            var newIniLines = targetSectionObj.OutputIniKeySectionForNewIniFile();
                            newIniFile.AddRange(newIniLines);
                        }
                    }
                }
            }

            return result;
        }

        public void OutputIniFileToLog()
        {
            try
            {
                var sbData = new StringBuilder();

                sbData.AppendLine("The updated ini setting is as follows");

                // Logs the lines of the last read, not what SetFile wrote, since SetFile does not
                // update _orgIniFileLines. Empty lines are dropped, but whitespace-only lines are
                // kept.
                _orgIniFileLines.Where(x => !string.IsNullOrEmpty(x)).ToList().ForEach(x => sbData.AppendLine(x ?? ""));
                Logger.Debug(Umbrella.Common.Data.Log.LogCategory.SettingIni, sbData.ToString());
            }
            catch (Exception ex)
            {
                // A failure while logging is written to the log instead of being thrown.
                Logger.Debug(Umbrella.Common.Data.Log.LogCategory.SettingIni,
                    $"{ex}");
            }
        }

        /// <summary>
        /// The base readers return int and GetFileWithErrorCode compares it with these values.
        /// Several names share a value, for example Normal, NoUsage, ParseIniFileSuccess and
        /// ParseSuccess are all 0, so ToString on such a value may print any of its names.
        /// </summary>
        public enum ParseIniFileError
        {
            Normal = 0,
            FileNotFound = 1,
            FileIoError = 2,
            SyntaxErrorInvalidSectionDefinition = 3,
            SyntaxErrorInvalidKeyDefinition = 4,
            SyntaxErrorDuplicatedSection = 5,
            SyntaxErrorDuplicatedKeyDefinition = 6,
            SameContentOfSection = 7,
            MissingIndispensableKeyDefinition = 8,
            RangeStartLargerValueThanRangeEnd = 9,
            SnmpV3WellKnownSimpleDesKeyError = 10,
            NormalModified = 11,
            ErrProfileSectionNotProper = 12,

            // the installer's (012) names: read, and read with values normalised
            NoUsage = Normal,
            ParseIniFileSuccess = Normal,
            DateFormatError = NormalModified,
            ParseIniFileWarning = NormalModified,
            // and its own checks: too many items, a folder path that is not absolute
            ParseIniFileErrorDataFormat = 100,
            /// <summary>
            /// Implicitly 101.
            /// </summary>
            InvalidPath,
            // used by 010 (the service)
            ParseSuccess = Normal,
            // used by 014
            DuplicatedKey = 200,
            /// <summary>
            /// Values continue from 200, so DuplicatedSection is 201 and SectionNameNotMatch is
            /// 210.
            /// </summary>
            DuplicatedSection,
            Incorrect8CharacterKey,
            IncorrectIpRange,
            IncorrectKey,
            IncorrectKeyUnderSection,
            IncorrectSection,
            IniFileNotFound,
            InternalError,
            MultipleDeviceLogKey,
            SectionNameNotMatch,
        }
    }
}

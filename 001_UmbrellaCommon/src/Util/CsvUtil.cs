using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using CsvHelper;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.LightSolutionData;
using Umbrella.Common.Data.LightSolutionDeviceData;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util.ConsumableReplacement;
using Umbrella.Common.Util.DetailsUsage;
using Umbrella.Common.Util.DeviceList;
using Umbrella.Common.Util.TransferredFiles;
using Umbrella.Common.Data.TransferredFiles;
using Umbrella.Common.Data.ConfigurationControl;

namespace Umbrella.Common.Util
{
    public static class CsvUtil
    {
        /// <summary>
        /// CSV text to String List
        /// </summary>
        /// <param name="csvText"></param>
        /// <param name="delim"></param>
        /// <returns></returns>
        public static List<string[]> CsvTextToList(string csvText, string delim = ",", bool trimFields = false)
        {
            var lines = new List<string[]>();

            // An empty or null delimiter yields an empty list without parsing, so callers cannot
            // tell it from empty input.
            if (string.IsNullOrEmpty(delim))
            {
                return lines;
            }
            using (var sr = new StringReader(csvText))
            using (var parser = new CsvParser(sr, CultureInfo.InvariantCulture))
            {
                parser.Configuration.Delimiter = delim;
                if (trimFields)
                {
                    parser.Configuration.TrimOptions = CsvHelper.Configuration.TrimOptions.Trim;
                }
                string[] values;
                // Read returns null at end of input; each array is one record, with quoted commas
                // and line breaks kept inside a single field.
                while ((values = parser.Read()) != null)
                {
                    lines.Add(values);
                }
            }
            return lines;
        }

        /// <summary>
        /// String ListのListをCSV文字列に変換(RFC4180準拠)
        /// </summary>
        /// <param name="lines">文字列配列のリスト</param>
        /// <param name="delim"></param>
        /// <returns>変換済みCSV文字列</returns>
        public static string StringsToCsvText(IEnumerable<string[]> lines, string delim = ",")
        {
            try
            {
                // Null here differs from the empty string returned for other failures, so callers
                // can tell a bad delimiter from a write error.
                if (string.IsNullOrEmpty(delim)) return null;

                // The StringWriter is read after the CsvWriter is disposed, so ToString sees
                // everything that was flushed.
                var sw = new StringWriter();
                using (var writer = new CsvWriter(sw, CultureInfo.InvariantCulture))
                {
                    writer.Configuration.Delimiter = delim;
                    foreach (var values in lines)
                    {
                        foreach (var value in values)
                        {
                            writer.WriteField(value);
                        }
                        writer.NextRecord();
                    }
                }
                return sw.ToString();
            }
            catch (InvalidOperationException)
            {
                // InvalidOperationException reaches the caller, while any other exception becomes
                // an empty string.
                throw;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// CSV文字列ダブルクォート付与(RFC4180準拠)
        /// </summary>
        public static string CsvDoubleQuotesIfNeed(string item)
        {
            // 付与条件を満たさない場合はそのまま返す
            if (string.IsNullOrEmpty(item))
            {
                // Null and empty both become an empty string, so the result is never null.
                return string.Empty;
            }
            if (!NeedDoubleQuotes(item))
            {
                return item;
            }
            return AddDoubleQuotes(item);
        }

        /// <summary>
        /// ダブルクォートのエスケープ処理を行い、ダブルクォートで囲む
        /// </summary>
        public static string AddDoubleQuotes(string item)
        {
            // 文字列中の"は""にエスケープする
            if (item.IndexOf('"') > -1)
            {
                // Each embedded quote is doubled before wrapping, e.g. a"b becomes "a""b".
                item = item.Replace("\"", "\"\"");
            }
            return "\"" + item + "\"";
        }

        /// <summary>
        /// ダブルクォート付与の必要性を判断する
        /// </summary>
        private static bool NeedDoubleQuotes(string item)
        {
            // ダブルクォート(")
            // カンマ(,)
            // CR、LF
            // 先頭または末尾の空白・タブ
            return item.IndexOf('"') > -1 ||
                item.IndexOf(',') > -1 ||
                item.IndexOf('\r') > -1 ||
                item.IndexOf('\n') > -1 ||
                item.StartsWith(" ", StringComparison.Ordinal) ||
                item.StartsWith("\t", StringComparison.Ordinal) ||
                item.EndsWith(" ", StringComparison.Ordinal) ||
                item.EndsWith("\t", StringComparison.Ordinal);
        }

        public static (bool, string) TargetDeviceListToCsv(List<TargetDeviceResult> results, string path, string delimiter = ",")
        {
            try
            {
                // FileMode.Create truncates any existing file, and UTF8Encoding(true) writes a
                // BOM.
                using (var writer = new CsvWriter(new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write), new UTF8Encoding(true)), CultureInfo.InvariantCulture))
                {
                    writer.Configuration.Delimiter = delimiter;
                    writer.Configuration.HasHeaderRecord = true;
                    writer.Configuration.RegisterClassMap(TargetDeviceMapper.CreateTargetDeviceMapper());
                    // Column order and headers come from the registered map, not from the property
                    // order.
                    writer.WriteRecords(results);
                }
                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.FileWrite, $"{ex.Message}");
                // Failures are logged and returned as a message rather than thrown; the caller
                // must check the flag.
                return (false, ex.Message);
            }
        }

        public static (bool, string) ConsumableReplacementListToCsv(List<ConsumableReplacement.ConsumableReplacement> results, string path, string delimiter = ",")
        {
            try
            {
                using (var writer = new CsvWriter(new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write), new UTF8Encoding(true)), CultureInfo.InvariantCulture))
                {
                    writer.Configuration.Delimiter = delimiter;
                    writer.Configuration.HasHeaderRecord = true;
                    writer.Configuration.RegisterClassMap(ConsumableReplacementMapper.CreateConsumableReplacementMapper());
                    writer.WriteRecords(results);
                }
                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.FileWrite, $"{ex.Message}");
                return (false, ex.Message);
            }
        }

        public static (bool, string) DetailsUsageListToCsv(List<DetailsUsage.DetailsUsage> results, string path, string delimiter = ",")
        {
            try
            {
                using (var writer = new CsvWriter(new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write), new UTF8Encoding(true)), CultureInfo.InvariantCulture))
                {
                    writer.Configuration.Delimiter = delimiter;
                    writer.Configuration.HasHeaderRecord = true;
                    writer.Configuration.RegisterClassMap(DetailsUsageMapper.CreateDetailsUsageMapper());
                    writer.WriteRecords(results);
                }
                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.FileWrite, $"{ex.Message}");
                return (false, ex.Message);
            }
        }

        public static void DeviceDataToCsv(List<DeviceData> devs)
        {
            // This writes to a relative path, so the file lands in the current working directory,
            // with no class map and no error handling.
            using (var writer = new CsvWriter(new StreamWriter("devicedata.csv"), CultureInfo.InvariantCulture))
            {
                writer.Configuration.Delimiter = ",";
                writer.Configuration.HasHeaderRecord = true;
                writer.WriteRecords(devs);
            }
        }

        public static (bool, string, string) MakeDeviceListCsv(List<DeviceDataUi> uiDevices, List<Tuple<string, bool>> columnKeyList, string delimiter = ",")
        {
            try
            {
                string resultStr;
                using (var ms = new MemoryStream())
                using (var sw = new StreamWriter(ms))
                using (var reader = new StreamReader(ms))
                using (var writer = new CsvWriter(sw, CultureInfo.InvariantCulture))
                {
                    writer.Configuration.Delimiter = delimiter;
                    writer.Configuration.HasHeaderRecord = true;
                    writer.Configuration.RegisterClassMap(DeviceDataMapper.CreateDeviceDataMapper(columnKeyList));
                    writer.WriteRecords(uiDevices);
                    // The flush and rewind must come before ReadToEnd, otherwise buffered text is
                    // missing or the read starts at the end of the stream.
                    sw.Flush();
                    ms.Seek(0, SeekOrigin.Begin);
                    resultStr = reader.ReadToEnd();
                }
                return (true, string.Empty, resultStr);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.FileWrite, $"{ex.Message}");
                return (false, ex.Message, string.Empty);
            }
        }

        /// <summary>The task log list: the columns of TaskLogDataMapper, fields split by delimiter.</summary>
        public static (bool, string, string) MakeTaskLogDataCsv(List<Util.TaskLogData.TaskLogDataResult> results, string delimiter)
        {
            try
            {
                using (var sw = new StringWriter())
                using (var writer = new CsvWriter(sw, CultureInfo.InvariantCulture))
                {
                    writer.Configuration.Delimiter = delimiter;
                    writer.Configuration.HasHeaderRecord = true;
                    writer.Configuration.RegisterClassMap(Util.TaskLogData.TaskLogDataMapper.CreateTaskLogMapper());
                    writer.WriteRecords(results);
                    writer.Flush();
                    return (true, string.Empty, sw.ToString());
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.FileWrite, $"{ex.Message}");
                return (false, ex.Message, string.Empty);
            }
        }

        public static List<DeviceDataUi> CsvToDeviceList(string path)
        {
            // The header is split on plain commas, so a quoted header containing a comma would
            // produce a different column list from the parser's.
            var headerLine = File.ReadLines(path).First();
            char delimiter = ',';
            var headerList = headerLine.Split(delimiter).ToList();
            using (var reader = new CsvReader(new StreamReader(path, Encoding.UTF8), CultureInfo.InvariantCulture))
            {
                reader.Configuration.Delimiter = delimiter.ToString(CultureInfo.InvariantCulture);
                reader.Configuration.HasHeaderRecord = true;
                // Turning off header validation and missing-field errors lets files with fewer or
                // unknown columns load, leaving absent fields unset.
                reader.Configuration.HeaderValidated = null;
                reader.Configuration.MissingFieldFound = null;
                reader.Configuration.RegisterClassMap(DeviceDataMapper.CreateDeviceDataMapper(headerList));
                // Every record passes through ToEmptyToNull, so blank cells arrive as null.
                var results = reader.GetRecords<DeviceDataUi>().Select(ToEmptyToNull).ToList();
                return results;
            }

            // EmptyからNullへの変換(削除済み機種のエイリアス名の再設定を行うため)
            DeviceDataUi ToEmptyToNull(DeviceDataUi original)
            {
                var newData = new DeviceDataUi();
                // Every property is copied through a string cast, so any non-string property ends
                // up null in the copy.
                original.GetType().GetProperties().ToList().ForEach(p =>
                {
                    var val = p.GetValue(original) as string;
                    p.SetValue(newData, string.IsNullOrEmpty(val) ? null : val);
                });
                return newData;
            }
        }

        public static void LsDeviceDataToCsvForDebug(List<LsDevice> devs, string path = "lsDeviceData.csv")
        {
            using (var writer = new CsvWriter(new StreamWriter(path), CultureInfo.InvariantCulture))
            {
                writer.Configuration.Delimiter = ",";
                writer.Configuration.HasHeaderRecord = true;
                writer.WriteRecords(devs);
            }
        }

        public static List<DeviceListPro3Header> GetDeviceListPro3HeaderData(string path)
        {
            using (var reader = new CsvReader(new StreamReader(path, Encoding.UTF8), CultureInfo.InvariantCulture))
            {
                reader.Configuration.Delimiter = ",";
                reader.Configuration.HasHeaderRecord = false;
                reader.Configuration.HeaderValidated = null;
                reader.Configuration.MissingFieldFound = null;
                // No header record is read, so the map must address columns by index.
                reader.Configuration.RegisterClassMap<DeviceListPro3HeaderCsvMap>();
                return reader.GetRecords<DeviceListPro3Header>().ToList();
            }
        }

        public static List<DeviceListPro3> GetDeviceListPro3Data(string path)
        {
            // This file is read in the system ANSI code page, unlike the UTF-8 header file.
            using (var reader = new CsvReader(new StreamReader(path, Encoding.Default), CultureInfo.InvariantCulture))
            {
                reader.Configuration.Delimiter = ",";
                reader.Configuration.HasHeaderRecord = false;
                reader.Configuration.HeaderValidated = null;
                reader.Configuration.MissingFieldFound = null;
                reader.Configuration.RegisterClassMap<DeviceListPro3CsvMap>();
                return reader.GetRecords<DeviceListPro3>().ToList();
            }
        }

        public static (bool, string) LsFunctionReportToCsv(List<LsFunctionReport> results, string path, string delimiter = ",")
        {
            try
            {
                using (var writer = new CsvWriter(new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write), new UTF8Encoding(true)), CultureInfo.InvariantCulture))
                {
                    writer.Configuration.Delimiter = delimiter;
                    writer.Configuration.HasHeaderRecord = true;
                    writer.Configuration.RegisterClassMap(LsFunctionReportMapper.CreateLsFunctionReportMapper());
                    writer.WriteRecords(results);
                }
                return (true, string.Empty);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.FileWrite, $"{ex.Message}");
                return (false, ex.Message);
            }
        }
    

        /// <summary>The CSV delimiter that the Preferences section of the user's setting.ini sets.</summary>
        public static string GetCsvDelimiterFromConfig()
        {
            return DelimiterToString(ServiceSetting.ServiceSettingManager.GetSettingData(Path.Combine(AppInfo.UserFolder, "setting.ini")).settingInfo.SectionPreferences.CsvDelimiter);
        }

        /// <summary>The character(s) written between CSV fields for the delimiter setting.</summary>
        public static string DelimiterToString(ConfigurationSectionPreferences.Delimiter delimiter)
        {
            switch (delimiter)
            {
                case ConfigurationSectionPreferences.Delimiter.Colon: return ":";
                case ConfigurationSectionPreferences.Delimiter.Equal: return "=";
                case ConfigurationSectionPreferences.Delimiter.Semicolon: return ";";
                case ConfigurationSectionPreferences.Delimiter.Space: return " ";
                case ConfigurationSectionPreferences.Delimiter.Tab: return "\t";
                default: return ",";
            }
        }

        /// <summary>
        /// The transferred-files list: one line per device under the header of
        /// TransferredFilesCsvManager, with outputCount template and database slots (empty when the
        /// device holds fewer files); timestamps in dateFormat.
        /// </summary>
        public static (bool result, string errorMessage, string csv) MakeTransferredFilesCsv(List<DeviceData> deviceDataList, int outputCount, string delimiter, string dateFormat)
        {
            try
            {
                var lines = new List<string[]> { TransferredFilesCsvManager.MakeTransferredFilesCsvHeader(outputCount).ToArray() };
                foreach (var device in deviceDataList)
                {
                    var data = new TransferredFilesCsvData(device, outputCount);
                    var line = new List<string> { data.ModelName, data.NodeName, data.IpAddress, data.SerialNumber, data.InstalledTemplates, data.InstalledDatabases };
                    for (int i = 0; i < outputCount; i++)
                    {
                        var t = i < data.TemplateList.Count ? data.TemplateList[i] : null;
                        line.AddRange(t == null ? new string[5] : new[] { t.Key.ToString(CultureInfo.InvariantCulture), t.FileName, t.Size.ToString(CultureInfo.InvariantCulture), DeviceDataUtil.ConvertDateFormat(t.Date, dateFormat), t.DbName });
                    }
                    for (int i = 0; i < outputCount; i++)
                    {
                        var d = i < data.DatabaseList.Count ? data.DatabaseList[i] : null;
                        line.AddRange(d == null ? new string[4] : new[] { d.Key.ToString(CultureInfo.InvariantCulture), d.FileName, d.Size.ToString(CultureInfo.InvariantCulture), DeviceDataUtil.ConvertDateFormat(d.Date, dateFormat) });
                    }
                    lines.Add(line.Select(v => v ?? string.Empty).ToArray());
                }
                var csv = StringsToCsvText(lines, delimiter);
                return string.IsNullOrEmpty(csv) ? (false, "The CSV text could not be made.", string.Empty) : (true, string.Empty, csv);
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.TransferredFilesExport, ex.Message);
                return (false, ex.Message, string.Empty);
            }
        }
    }
}

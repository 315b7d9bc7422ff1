using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// PML over PJL: a request is the UEL start, one "@PJL DMINFO" line per OID carrying the
    /// DmInfoParam ASCII hex, and the UEL end; a device answers one hex item per OID, each ending
    /// with CRLF and a form feed. Value types come from the PJL conversion table.
    /// </summary>
    public class SettingPjlConvertHelper
    {
        public const string PJL_UEL_START = "\u001B%-12345X@PJL\r\n";
        public const string PJL_PML = "@PJL DMINFO ASCIIHEX=\"{0}\"";
        public const string PJL_UEL_END = "\u001B%-12345X";
        private const string PJL_END_LINE = "\r\n";

        /// <summary>
        /// Secure function lock: its initialisation and setting objects, whose values travel as PJL
        /// (DmInfoParam reads them as TYPE_PJL). Their numbers are not in this tree: these are
        /// placeholders under the maker's MIB prefix.
        /// </summary>
        public const string OID_SFL_FUNCLOCK_INIT = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.53.1.0";
        public const string OID_SFL_FUNCLOCK_SETTING = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.53.2.0";

        /// <summary>Options of a PML conversion: which PJL table gives the value types.</summary>
        public class PjlConvertOptions : ConvertOptions
        {
        }

        private readonly Dictionary<string, string> _typesByOid;

        public SettingPjlConvertHelper(PjlConvertOptions options)
        {
            _typesByOid = DmInfoParam.ConvertToDmInfoTypeDic(LoadPjlTable(options).Where(i => i.Target != null).ToList());
        }

        /// <summary>
        /// Reads the PJL conversion table (CSV with a header row, PjlTableCsvMapper columns) named
        /// by the options; without one the table is empty.
        /// </summary>
        public static List<PjlConversionTableItem> LoadPjlTable(ConvertOptions options)
        {
            if (string.IsNullOrEmpty(options?.PjlTable) || !File.Exists(options.PjlTable))
            {
                return new List<PjlConversionTableItem>();
            }
            using (var reader = new StreamReader(options.PjlTable, Encoding.UTF8))
            using (var csv = new CsvReader(reader, CultureInfo.InvariantCulture))
            {
                csv.Configuration.RegisterClassMap<PjlTableCsvMapper>();
                return csv.GetRecords<PjlConversionTableItem>().ToList();
            }
        }

        /// <summary>A get request for the OIDs, in list order.</summary>
        public byte[] ConvertForGetPml(List<string> oids)
        {
            return Wrap(oids.Select(oid => new DmInfoParam { Command = SettingConverter.CommandType.Get, Oid = oid }));
        }

        /// <summary>A set request of one OID; the value's type is the table's, else follows the value.</summary>
        public byte[] ConvertForSetPml(string oid, object value)
        {
            return Wrap(new[] { new DmInfoParam { Command = SettingConverter.CommandType.Set, Oid = oid, Value = value, TypeName = GetTypeName(oid, value) } });
        }

        /// <summary>
        /// The values of an answer by OID: typed where the table names the OID's type, else the
        /// value's ASCII hex. Items that do not parse are left out.
        /// </summary>
        public Dictionary<string, object> AnalyzeAcquiredDataPml(byte[] data)
        {
            var results = new Dictionary<string, object>();
            var items = Encoding.UTF8.GetString(data ?? new byte[0]).Split(new[] { PJL_END_LINE + "\f" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in items.Select(i => i.Trim()))
            {
                DmInfoParam param;
                try
                {
                    var oid = DmInfoParam.GetOid(item);
                    param = oid != null && !_typesByOid.ContainsKey(oid) && !oid.Equals(OID_SFL_FUNCLOCK_INIT, StringComparison.Ordinal) && !oid.Equals(OID_SFL_FUNCLOCK_SETTING, StringComparison.Ordinal)
                        ? DmInfoParam.FromAsciiHex(item, new Dictionary<string, string> { { oid, PjlConversionTableItem.TYPE_BINARYHEX } })
                        : DmInfoParam.FromAsciiHex(item, _typesByOid);
                    if (param?.Value is byte[] bytes)
                    {
                        param.Value = DmInfoParam.ByteArrayToHex(bytes);
                    }
                }
                catch (Exception)
                {
                    param = null;
                }
                if (param?.Oid != null && param.Error == DmInfoParam.ErrorType.None && !results.ContainsKey(param.Oid))
                {
                    results.Add(param.Oid, param.Value);
                }
            }
            return results;
        }

        private string GetTypeName(string oid, object value)
        {
            if (_typesByOid.TryGetValue(oid, out var type))
            {
                return type;
            }
            switch (value)
            {
                case bool _:
                    return PjlConversionTableItem.TYPE_BOOL;
                case byte[] _:
                    return PjlConversionTableItem.TYPE_BINARYHEX;
                case DateTime _:
                    return PjlConversionTableItem.TYPE_BINARYDATETIME;
                case string _:
                    return PjlConversionTableItem.TYPE_CHARSTRING;
                default:
                    return PjlConversionTableItem.TYPE_INTEGER;
            }
        }

        private static byte[] Wrap(IEnumerable<DmInfoParam> requests)
        {
            var text = new StringBuilder(PJL_UEL_START);
            foreach (var request in requests)
            {
                text.Append(string.Format(CultureInfo.InvariantCulture, PJL_PML, request.ToAsciiHex())).Append(PJL_END_LINE);
            }
            return Encoding.ASCII.GetBytes(text.Append(PJL_UEL_END).ToString());
        }
    }
}

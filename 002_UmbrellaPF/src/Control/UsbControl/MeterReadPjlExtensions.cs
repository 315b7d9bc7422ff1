/*
 * Turns a parsed meter-read object into a flat map from SNMP-style dotted OID strings to value
 * strings. MrMibId names each field, and Id2Oid maps it to an OID. Entries in Id2Oid that end in a
 * dot are table columns, and a 1-based row number is appended to them; the others are used as
 * complete keys. ToMibFormat walks the meter-read object one section at a time. It hex-encodes
 * text and uses the two private formatters to pack counter groups into tagged hex records, each
 * group ending in "FF". Every entry goes in through Dictionary.Add, so a repeated key throws
 * rather than overwriting the earlier value.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Globalization;

namespace Umbrella.PF.Control.UsbControl
{
    public static class MeterReadPjlExtensions
    {
        /// <summary>
        /// Members are used only as keys into Id2Oid, so their implicit numeric values never appear
        /// in the output.
        /// </summary>
        public enum MrMibId
        {
            HrDeviceIndex,
            HrDeviceDescr,
            BrInfoSerialNumber,
            PrtGeneralSerialNumber,
            BrInfoDeviceRomVersion,
            BrInfoPrinterUStatus,
            PrtAlertIndex,
            PrtAlertLocation,
            BrNotificationGroup,
            BrInfoCounter,
            PrtMarkerLifeCount,
            BrInfoMaintenance,
            BrInfoMaintenance2,
            BrInfoNextCare,
            BrInfoCoverage,
            BrInfoReplaceCount,
            BrInfoJamCount,
            BrPrintPagesClassifiedSxDxIndex,
            BrPrintPagesClassifiedSxDxPaperSize,
            BrPrintPagesClassifiedSxDxCounter,
            BrPrintPagesClassifiedSxIndex,
            BrPrintPagesClassifiedSxPaperSize,
            BrPrintPagesClassifiedSxCounter,
            BrPrintPagesClassifiedDxIndex,
            BrPrintPagesClassifiedDxPaperSize,
            BrPrintPagesClassifiedDxCounter,
            BrPrintPagesFuncIndex,
            BrPrintPagesFuncType,
            BrPrintPagesFuncCounter,
            BrScanCountIndexCount,
            BrScanCountIndex,
            BrScanCountType,
            BrScanCountCounter,
            BrPrintPagesIndex,
            BrPrintPagesPaperSize,
            BrPrintPages,
            BrErrorHistoryIndex,
            BrErrorHistoryDescription,
            BrErrorHistoryDescriptionPageCount,
            BrErrorHistoryCount,
            BrInfoFinishingCount,
            BrInfoCoverageDetail,
        }

        /// <summary>
        /// Every MrMibId member has an entry here. Values ending in '.' are column prefixes:
        /// ToMibFormat appends the row number, so the first alert code is written under the
        /// PrtAlertIndex prefix followed by 1. The field is public, static and writable, so
        /// changing an entry changes the keys that every later call emits.
        /// </summary>
        public static Dictionary<MrMibId, string> Id2Oid = new Dictionary<MrMibId, string>
        {
            { MrMibId.HrDeviceIndex, "1.3.6.1.2.1.25.3.2.1.1.1" },
            { MrMibId.HrDeviceDescr, "1.3.6.1.2.1.25.3.2.1.3.1" },
            { MrMibId.BrInfoSerialNumber, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.1.0" },
            { MrMibId.PrtGeneralSerialNumber, "1.3.6.1.2.1.43.5.1.1.17.1" },
            { MrMibId.BrInfoDeviceRomVersion, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.17.0" },
            { MrMibId.BrInfoPrinterUStatus, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.6.0" },
            { MrMibId.PrtAlertIndex, "1.3.6.1.2.1.43.18.1.1.1.1." },
            { MrMibId.PrtAlertLocation, "1.3.6.1.2.1.43.18.1.1.6.1." },
            { MrMibId.BrNotificationGroup, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.58.1.1.2." },
            { MrMibId.BrInfoCounter, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.10.0" },
            { MrMibId.PrtMarkerLifeCount, "1.3.6.1.2.1.43.10.2.1.4.1.1" },
            { MrMibId.BrInfoMaintenance, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.8.0" },
            { MrMibId.BrInfoMaintenance2, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.78.0" },
            { MrMibId.BrInfoNextCare, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.11.0" },
            { MrMibId.BrInfoCoverage, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.18.0" },
            { MrMibId.BrInfoReplaceCount, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.20.0" },
            { MrMibId.BrInfoJamCount, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.21.0" },
            { MrMibId.BrPrintPagesClassifiedSxDxIndex, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.2.1.1." },
            { MrMibId.BrPrintPagesClassifiedSxDxPaperSize, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.2.1.2." },
            { MrMibId.BrPrintPagesClassifiedSxDxCounter, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.2.1.3." },
            { MrMibId.BrPrintPagesClassifiedSxIndex, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.3.1.1." },
            { MrMibId.BrPrintPagesClassifiedSxPaperSize, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.3.1.2." },
            { MrMibId.BrPrintPagesClassifiedSxCounter, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.3.1.3." },
            { MrMibId.BrPrintPagesClassifiedDxIndex, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.4.1.1." },
            { MrMibId.BrPrintPagesClassifiedDxPaperSize, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.4.1.2." },
            { MrMibId.BrPrintPagesClassifiedDxCounter, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.4.1.3." },
            { MrMibId.BrPrintPagesFuncIndex, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.21.1.1." },
            { MrMibId.BrPrintPagesFuncType, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.21.1.2." },
            { MrMibId.BrPrintPagesFuncCounter, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.21.1.3." },
            { MrMibId.BrScanCountIndexCount, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.54.2.1.0" },
            { MrMibId.BrScanCountIndex, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.54.2.2.1.1." },
            { MrMibId.BrScanCountType, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.54.2.2.1.2." },
            { MrMibId.BrScanCountCounter, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.54.2.2.1.3." },
            { MrMibId.BrPrintPagesIndex, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.1.1.1." },
            { MrMibId.BrPrintPagesPaperSize, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.1.1.2." },
            { MrMibId.BrPrintPages, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.52.1.1.3." },
            { MrMibId.BrErrorHistoryIndex, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.51.2.1.1." },
            { MrMibId.BrErrorHistoryDescription, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.51.2.1.2." },
            { MrMibId.BrErrorHistoryDescriptionPageCount, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.51.2.1.3." },
            { MrMibId.BrErrorHistoryCount, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.51.1.0" },
            { MrMibId.BrInfoFinishingCount, "1.3.6.1.4.1.2435.2.4.3.2435.20.7.4.0" },
            { MrMibId.BrInfoCoverageDetail, "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.84.0" },
        };
        /// <summary>
        /// Packs one integer counter as a hex record: a tag byte, an optional "01" byte when flag
        /// is set, a length byte, then the value in that many bytes. Throws if value is not a
        /// decimal integer that fits in an int.
        /// </summary>
        static string ToMibDataFormat(int id, string value, int mindigits = 0, bool flag = false)
        {
            // Byte count is the hex digit count rounded up to whole bytes: 300 is "12C", three
            // digits, so (3+1)/2 = 2. Zero prints as "0" and takes one byte.
            var len = (Convert.ToInt32(value, CultureInfo.InvariantCulture).ToString("X", CultureInfo.InvariantCulture).Length + 1) / 2;
            // mindigits is compared with the byte count, so it acts as a minimum number of bytes;
            // 0 means no minimum.
            if (mindigits != 0)
            {
                len = len > mindigits ? len : mindigits;
            }
            // The width is len*2 hex digits, so the value is zero-padded to fill whole bytes.
            var hhexf = string.Format("X{0}", len * 2);
            // Trace for id 1, "300", mindigits 4, flag true: len rises from 2 to 4, giving "01" +
            // "01" + "04" + "0000012C". X2 is only a minimum width, so an id or len above 255
            // would print more than two digits.
            return string.Format("{0:X2}{1}{2:X2}{3}", id, flag ? "01" : string.Empty, len, Convert.ToInt32(value, CultureInfo.InvariantCulture).ToString(hhexf, CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Packs a decimal reading as a tag byte, a length byte, then the integer part and the
        /// fractional part, each written in hex.
        /// </summary>
        static string ToMibDecimalDataLikeCoverageFormat(int id, string value, string decival, int mindigits = 0)
        {
            // Here len comes from the decimal digit count of both parts joined together, not from
            // their hex form: "5" and "25" give "525", so len is (3+1)/2 = 2.
            var len = ((value + decival).Length + 1) / 2;
            if (mindigits != 0)
            {
                len = len > mindigits ? len : mindigits;
            }
            // The width is len, not len*2, so each part is padded to len hex digits and the two
            // parts together fill len bytes.
            var hhexf = string.Format("X{0}", len);
            // Trace for id 3, "5", "25", mindigits 2: "03" + "02" + "05" + "19" gives "03020519".
            return string.Format("{0:X2}{1:X2}{2}", id, len, Convert.ToInt32(value, CultureInfo.InvariantCulture).ToString(hhexf, CultureInfo.InvariantCulture) + Convert.ToInt32(decival, CultureInfo.InvariantCulture).ToString(hhexf, CultureInfo.InvariantCulture));
        }
        /// <summary>
        /// Fills the map in a fixed order of sections. Empty collections are skipped, except
        /// NextCare, Coverage and error history, which still write entries.
        /// </summary>
        public static Tuple<bool, Dictionary<string, string>> ToMibFormat(this MeterReadPjl m)
        {
            // ASCII bytes become uppercase hex pairs once BitConverter's dashes are removed: "AB"
            // becomes "4142". Encoding.ASCII turns characters outside 7-bit range into '?', which
            // is "3F".
            string ToHexString(string str)
            {
                return BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(str)).Replace("-", string.Empty);
            }
            // The UTF-8 variant keeps non-ASCII text, and such characters take several byte pairs
            // each.
            string ToHexStringUtf8(string str)
            {
                return BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(str)).Replace("-", string.Empty);
            }
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // The description is the model with a fixed prefix, hex-encoded. Device index "1" is
            // written only when a model is present.
            if (!string.IsNullOrEmpty(m.Model))
            {
                dic.Add(Id2Oid[MrMibId.HrDeviceDescr], ToHexString("Examplecorp " + m.Model));
                dic.Add(Id2Oid[MrMibId.HrDeviceIndex], "1");
            }
            // The same hex-encoded serial is stored under both serial-number OIDs.
            if (!string.IsNullOrEmpty(m.Serial))
            {
                dic.Add(Id2Oid[MrMibId.BrInfoSerialNumber], ToHexString(m.Serial));
                dic.Add(Id2Oid[MrMibId.PrtGeneralSerialNumber], ToHexString(m.Serial));
            }
            if (!string.IsNullOrEmpty(m.MainVersion))
            {
                dic.Add(Id2Oid[MrMibId.BrInfoDeviceRomVersion], ToHexString(m.MainVersion));
            }
            // Each code becomes one alert row: the location column holds the code itself, and the
            // index column holds its 1-based position.
            foreach (var j in m.Code.Select((v, i) => new { v, i }))
            {
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.PrtAlertLocation], j.i + 1), j.v);
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.PrtAlertIndex], j.i + 1), (j.i + 1).ToString(CultureInfo.InvariantCulture));
                // The first code is also copied to the scalar status OID, so with no codes no
                // status entry exists.
                if (j.i == 0)
                {
                    dic.Add(Id2Oid[MrMibId.BrInfoPrinterUStatus], j.v);
                }
            }
            // Group ids become rows numbered from 1, in enumeration order.
            foreach (var j in m.GroupId.Select((v, i) => new { v, i }))
            {
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrNotificationGroup], j.i + 1), j.v);
            }
            // The Any() guard matters because Aggregate without a seed throws on an empty
            // sequence.
            if (m.BrInfoCounter.Any())
            {
                // Each pair is packed with the "01" byte and at least 4 value bytes, the records
                // are concatenated, and "FF" ends the blob.
                dic.Add(Id2Oid[MrMibId.BrInfoCounter], m.BrInfoCounter.Select(x => ToMibDataFormat(x.Key, x.Value, 4, true)).Aggregate((a, b) => a + b) + "FF");
                // The raw element read by index 0 is stored unencoded as the marker life count.
                dic.Add(Id2Oid[MrMibId.PrtMarkerLifeCount], m.BrInfoCounter[0]);
            }
            if (m.BrInfoMaintenance.Any())
            {
                dic.Add(Id2Oid[MrMibId.BrInfoMaintenance], m.BrInfoMaintenance.Select(x => ToMibDataFormat(x.Key, x.Value, 4, true)).Aggregate((a, b) => a + b) + "FF");
            }
            if (m.BrInfoMaintenance2.Any())
            {
                dic.Add(Id2Oid[MrMibId.BrInfoMaintenance2], m.BrInfoMaintenance2.Select(x => ToMibDataFormat(x.Key, x.Value, 4, true)).Aggregate((a, b) => a + b) + "FF");
            }
            // Unlike the maintenance groups, an empty NextCare still writes its OID, with an empty
            // string as the value.
            if (m.BrInfoNextCare.Any())
            {
                dic.Add(Id2Oid[MrMibId.BrInfoNextCare], m.BrInfoNextCare.Select(x => ToMibDataFormat(x.Key, x.Value, 4, true)).Aggregate((a, b) => a + b) + "FF");
            }
            else
            {
                dic.Add(Id2Oid[MrMibId.BrInfoNextCare], string.Empty);
            }
            if (m.BrInfoCoverage.Any())
            {
                var cov = string.Empty;
                foreach (var c in m.BrInfoCoverage)
                {
                    // A reading with no '.' keeps the fraction "00", which parses to zero.
                    var coveralc = "00";
                    // "12.5" splits into "12" and "5". A value with two or more dots, such as
                    // "1.2.3", leaves the fraction at "00".
                    var splitcov = c.Value.Split('.');
                    // Round-tripping through int drops leading zeros, so "007" becomes "7".
                    // Non-numeric text throws FormatException.
                    var decis = Convert.ToInt32(splitcov[0], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    if (splitcov.Length == 2)
                    {
                        // The fraction is normalised the same way, so "1.50" gives fraction 50 and
                        // "1.5" gives 5.
                        coveralc = Convert.ToInt32(splitcov[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    }
                    // Each coverage record is at least 2 bytes of value.
                    cov += ToMibDecimalDataLikeCoverageFormat(c.Key, decis, coveralc, 2);
                }
                dic.Add(Id2Oid[MrMibId.BrInfoCoverage], cov + "FF");
            }
            else
            {
                // An empty coverage set still writes the OID, with an empty string as the value.
                dic.Add(Id2Oid[MrMibId.BrInfoCoverage], string.Empty);
            }
            if (m.BrInfoReplaceCount.Any())
            {
                // With no minimum and no flag byte, each replace count takes the fewest whole
                // bytes its value needs.
                dic.Add(Id2Oid[MrMibId.BrInfoReplaceCount], m.BrInfoReplaceCount.Select(x => ToMibDataFormat(x.Key, x.Value)).Aggregate((a, b) => a + b) + "FF");
            }
            if (m.BrInfoJamCount.Any())
            {
                // Key 161 gets at least 4 value bytes and every other jam counter at least 2.
                dic.Add(Id2Oid[MrMibId.BrInfoJamCount], m.BrInfoJamCount.Select(x => ToMibDataFormat(x.Key, x.Value, x.Key == 161 ? 4 : 2)).Aggregate((a, b) => a + b) + "FF");
            }

            // Each scan counter becomes a row: the index is its 1-based position, the type is its
            // key, and the counter is its value string unchanged.
            foreach (var j in m.BrScanCount.Select((v, i) => new { v, i }))
            {

                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrScanCountIndex], j.i + 1), (j.i + 1).ToString(CultureInfo.InvariantCulture));
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrScanCountType], j.i + 1), j.v.Key.ToString(CultureInfo.InvariantCulture));
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrScanCountCounter], j.i + 1), j.v.Value);
            }
            // The number of scan rows goes to a scalar OID, but only when there is at least one
            // row.
            if (m.BrScanCount.Any())
            {
                dic.Add(Id2Oid[MrMibId.BrScanCountIndexCount] ?? "", m.BrScanCount.Count.ToString(CultureInfo.InvariantCulture));

            }

            // Print-page rows use the same layout as scan rows, with the key as paper size, but no
            // row count is written.
            foreach (var j in m.BrPrintPages.Select((v, i) => new { v, i }))
            {

                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesPaperSize], j.i + 1), j.v.Key.ToString(CultureInfo.InvariantCulture));
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPages], j.i + 1), j.v.Value);
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesIndex], j.i + 1), (j.i + 1).ToString(CultureInfo.InvariantCulture));
            }

            // Function counters follow the same index, key and value row layout.
            foreach (var j in m.BrPrintPnagesFuncCount.Select((v, i) => new { v, i }))
            {
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesFuncIndex], j.i + 1), (j.i + 1).ToString(CultureInfo.InvariantCulture));
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesFuncType], j.i + 1), j.v.Key.ToString(CultureInfo.InvariantCulture));
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesFuncCounter], j.i + 1), j.v.Value);
            }

            // When descriptions exist, descriptions and page counts are written as two separately
            // numbered runs.
            if (m.ErrorHistoryDescription.Any())
            {
                foreach (var j in m.ErrorHistoryDescription.Select((v, i) => new { v, i }))
                {
                    dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrErrorHistoryIndex], j.i + 1), (j.i + 1).ToString(CultureInfo.InvariantCulture));
                    // Descriptions are hex-encoded as UTF-8 rather than ASCII.
                    dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrErrorHistoryDescription], j.i + 1), ToHexStringUtf8(j.v.Value));

                }
                // Page counts are numbered by their own position, so their row count can differ
                // from the description rows. They are written only when descriptions also exist.
                foreach (var j in m.ErrorHistoryDescriptionPageCount.Select((v, i) => new { v, i }))
                {
                    dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrErrorHistoryDescriptionPageCount], j.i + 1), j.v.Value);

                }
                // The count comes from m.ErrorHistoryCount, not from the number of rows written.
                dic.Add(Id2Oid[MrMibId.BrErrorHistoryCount] ?? "", m.ErrorHistoryCount.ToString(CultureInfo.InvariantCulture));
            }
            else
            {
                // With no history, ten placeholder rows are written, each with an empty
                // description and page count "0", and the count is set to "10".
                for (int cc = 1; cc <= 10; cc++)
                {
                    dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrErrorHistoryIndex], cc), (cc).ToString(CultureInfo.InvariantCulture));
                    dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrErrorHistoryDescription], cc), string.Empty);
                    dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrErrorHistoryDescriptionPageCount], cc), "0");
                }
                dic.Add(Id2Oid[MrMibId.BrErrorHistoryCount] ?? "", "10");
            }

            // The three classified tables share one layout: a 1-based index, the key as paper
            // size, and the value as counter.
            foreach (var j in m.BrPrintPagesClassifiedsxdx.Select((v, i) => new { v, i }))
            {
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesClassifiedSxDxIndex], j.i + 1), (j.i + 1).ToString(CultureInfo.InvariantCulture));
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesClassifiedSxDxPaperSize], j.i + 1), (j.v.Key).ToString(CultureInfo.InvariantCulture));
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesClassifiedSxDxCounter], j.i + 1), j.v.Value);
            }
            foreach (var j in m.BrPrintPagesClassifiedsx.Select((v, i) => new { v, i }))
            {
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesClassifiedSxIndex], j.i + 1), (j.i + 1).ToString(CultureInfo.InvariantCulture));
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesClassifiedSxPaperSize], j.i + 1), (j.v.Key).ToString(CultureInfo.InvariantCulture));
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesClassifiedSxCounter], j.i + 1), j.v.Value);
            }

            foreach (var j in m.BrPrintPagesClassifieddx.Select((v, i) => new { v, i }))
            {
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesClassifiedDxIndex], j.i + 1), (j.i + 1).ToString(CultureInfo.InvariantCulture));
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesClassifiedDxPaperSize], j.i + 1), (j.v.Key).ToString(CultureInfo.InvariantCulture));
                dic.Add(string.Format("{0}{1}", Id2Oid[MrMibId.BrPrintPagesClassifiedDxCounter], j.i + 1), j.v.Value);
            }

            // Finishing counts use the same compact format as replace counts and are omitted when
            // empty.
            if (m.BrInfoFinishingCount.Any())
            {
                dic.Add(Id2Oid[MrMibId.BrInfoFinishingCount], m.BrInfoFinishingCount.Select(x => ToMibDataFormat(x.Key, x.Value)).Aggregate((a, b) => a + b) + "FF");
            }
            // Coverage detail is parsed exactly like coverage, but when empty no entry is written.
            if (m.BrInfoCoverageDetail.Any())
            {
                var cov = string.Empty;
                foreach (var c in m.BrInfoCoverageDetail)
                {
                    var coveralc = "00";
                    var splitcov = c.Value.Split('.');
                    var decis = Convert.ToInt32(splitcov[0], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    if (splitcov.Length == 2)
                    {
                        coveralc = Convert.ToInt32(splitcov[1], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                    }
                    cov += ToMibDecimalDataLikeCoverageFormat(c.Key, decis, coveralc, 2);
                }
                dic.Add(Id2Oid[MrMibId.BrInfoCoverageDetail], cov + "FF");
            }

            // The flag is always true at this single return. Parse errors surface as exceptions,
            // not as false.
            return new Tuple<bool, Dictionary<string, string>>(true, dic);
        }
    }
}

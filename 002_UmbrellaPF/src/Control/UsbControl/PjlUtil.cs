using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.PF.Control.Contents;
using Umbrella.PF.Protocol.UsbPort;

namespace Umbrella.PF.Control.UsbControl
{
    /// <summary>
    /// PJL over USB: sends the PjlIdContents requests to a printer (through its driver's port, or
    /// without a driver through UsbSwitcher) and reads the answers. An answer is the echoed
    /// "@PJL ..." line, then its value lines ("VALUE", "KEY=VALUE" or hex text), then a form feed.
    /// </summary>
    public static class PjlUtil
    {
        /// <summary>What separates the lines of an answer.</summary>
        public static readonly char[] DelimiterChars = { '\r', '\n', '\f' };

        private const int TimeoutSec = 30;

        /// <summary>
        /// Asks each id through the driver's port, in order; stops at the first failure, whose code
        /// is returned with the answers read so far.
        /// </summary>
        public static Tuple<int, List<PjlData>> Get(List<PjlIdContents.PjlId> ids, PjlUsbWrapper pjlUsb)
        {
            var list = new List<PjlData>();
            foreach (var id in ids)
            {
                Brlm03aCaller.GetReadBackFromPrinter(pjlUsb.DriverName, pjlUsb.PrinterHandler, PjlIdContents.GetPjlCommandBytes(id), out var readBack, out var result, TimeoutSec);
                if (result != Brlm03aCaller.Success)
                {
                    return new Tuple<int, List<PjlData>>(result, list);
                }
                list.Add(ToPjlData(id, readBack));
            }
            return new Tuple<int, List<PjlData>>(Brlm03aCaller.Success, list);
        }

        /// <summary>Get through the driver when its port is open, else without a driver.</summary>
        public static Tuple<int, List<PjlData>> GetWithOrWithoutDriver(List<PjlIdContents.PjlId> ids, DeviceData deviceData, PjlUsbWrapper pjlUsb)
        {
            if (pjlUsb != null && pjlUsb.IsOpenPrinterHandler())
            {
                return Get(ids, pjlUsb);
            }
            var list = new List<PjlData>();
            var switcher = new UsbSwitcher(deviceData, CancellationToken.None);
            foreach (var id in ids)
            {
                var (readBack, result) = switcher.GetReadBackFromPrinterWoDriver(PjlIdContents.GetPjlCommandBytes(id)).Result;
                if (result != Brlm03aCaller.Success)
                {
                    return new Tuple<int, List<PjlData>>(result, list);
                }
                list.Add(ToPjlData(id, readBack));
            }
            return new Tuple<int, List<PjlData>>(Brlm03aCaller.Success, list);
        }

        /// <summary>Asks the printer's status, so that its status line is refreshed after a job.</summary>
        public static bool WriteStatus(PjlUsbWrapper pjlUsb)
        {
            return pjlUsb != null && Brlm03aCaller.WriteToPrinter(pjlUsb.DriverName, pjlUsb.PrinterHandler, PjlSendData.PjlStatus, out _);
        }

        public static void ExecuteWriteStatus(DeviceData device, LogCategory category = LogCategory.PjlUsbUtil)
        {
            var pjlUsb = new PjlUsbWrapper(device.ModelName, device.Serial);
            if (!pjlUsb.IsOpenPrinterHandler() || !WriteStatus(pjlUsb))
            {
                Logger.Debug(category, $"WriteStatus error:(ModelName:{device.ModelName}, Serial Number:{device.Serial})");
            }
        }

        /// <summary>WriteStatus to each device; results gets one entry a device.</summary>
        public static async Task ExecuteWriteStatusAsync(List<DeviceData> devices, List<UmbrellaCallbackResult> results, LogCategory category = LogCategory.PjlUsbUtil)
        {
            foreach (var device in devices)
            {
                var result = await Task.Run(() =>
                {
                    var pjlUsb = new PjlUsbWrapper(device.ModelName, device.Serial);
                    return !pjlUsb.IsOpenPrinterHandler() ? pjlUsb.Result : WriteStatus(pjlUsb) ? CallbackResult.Success : CallbackResult.UsbWriteError;
                }).ConfigureAwait(false);
                if (result != CallbackResult.Success)
                {
                    Logger.Debug(category, $"WriteStatus error:(ModelName:{device.ModelName}, Serial Number:{device.Serial})");
                }
                results.Add(new UmbrellaCallbackResult { MachineId = device.MachineId, Result = result });
            }
        }

        /// <summary>Waits up to maxWaitTimeSeconds until the printer answers PJL again, asking every intervalSeconds.</summary>
        public static bool WaitBootDeviceForUsb(DeviceData deviceData, long maxWaitTimeSeconds, int intervalSeconds)
        {
            var watch = Stopwatch.StartNew();
            do
            {
                Thread.Sleep(intervalSeconds * 1000);
                var pjlUsb = new PjlUsbWrapper(deviceData.ModelName, deviceData.Serial);
                if (GetWithOrWithoutDriver(new List<PjlIdContents.PjlId> { PjlIdContents.PjlId.SerialNumber }, deviceData, pjlUsb).Item1 == Brlm03aCaller.Success)
                {
                    return true;
                }
            }
            while (watch.Elapsed.TotalSeconds < maxWaitTimeSeconds);
            return false;
        }

        /// <summary>The value lines of an answer: the echoed request and the UEL left out.</summary>
        private static IEnumerable<string> ValueLines(string answer)
        {
            return (answer ?? string.Empty).Split(DelimiterChars, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => x.Trim())
                .Where(x => x.Length > 0 && !x.StartsWith("@PJL", StringComparison.Ordinal) && !x.StartsWith("\u001B", StringComparison.Ordinal));
        }

        /// <summary>The value of a DINQUIRE answer (its first value line, unquoted).</summary>
        public static string AnalysisDinquire(string answer)
        {
            return ValueLines(answer).FirstOrDefault()?.Trim('"') ?? string.Empty;
        }

        /// <summary>The value of an INFO answer (its value lines, unquoted, one a line).</summary>
        public static string AnalysisInfo(string answer)
        {
            return string.Join("\r\n", ValueLines(answer).Select(x => x.Trim('"')));
        }

        /// <summary>A counter of an INFO answer: the digits of its first value.</summary>
        public static string AnalysisInfoLikeCountervalue(string answer)
        {
            var value = ValueLines(answer).Select(x => x.Contains("=") ? x.Split(new[] { '=' }, 2)[1] : x).FirstOrDefault() ?? string.Empty;
            return new string(value.Where(char.IsDigit).ToArray());
        }

        /// <summary>The CODE values of an INFO STATUS answer, comma-separated.</summary>
        public static string AnalysisStatus(string answer)
        {
            return string.Join(",", Pairs(answer).Where(x => x.Key == "CODE").Select(x => x.Value));
        }

        /// <summary>The page counts of an answer by name ("KEY=VALUE" lines; a bare number is "print_page_count").</summary>
        public static Dictionary<string, string> AnalysisPages(string answer)
        {
            var pages = new Dictionary<string, string>();
            foreach (var line in ValueLines(answer))
            {
                var pair = line.Split(new[] { '=' }, 2);
                pages[pair.Length == 2 ? pair[0].Trim().ToLowerInvariant() : "print_page_count"] = (pair.Length == 2 ? pair[1] : pair[0]).Trim().Trim('"');
            }
            return pages;
        }

        /// <summary>
        /// The error history by entry number: each "PAGE=n" starts an entry ("page"), the next
        /// "ERROR"/"STRING" value is its text ("string"); a hex answer is read as text first.
        /// </summary>
        public static Dictionary<int, Dictionary<string, string>> AnalysisErrors(string answer, string hexAnswer)
        {
            var errors = new Dictionary<int, Dictionary<string, string>>();
            var lines = ValueLines(answer).ToList();
            if (!lines.Any(x => x.Contains("=")) && !string.IsNullOrEmpty(hexAnswer))
            {
                lines = ValueLines(ConvHexString(hexAnswer)).ToList();
            }
            int index = 0;
            foreach (var pair in lines.Where(x => x.Contains("=")).Select(x => x.Split(new[] { '=' }, 2)))
            {
                var key = pair[0].Trim().ToUpperInvariant();
                if (key.StartsWith("PAGE", StringComparison.Ordinal))
                {
                    errors[++index] = new Dictionary<string, string> { { "page", pair[1].Trim().Trim('"') } };
                }
                else if (index > 0 && (key.StartsWith("ERROR", StringComparison.Ordinal) || key.StartsWith("STRING", StringComparison.Ordinal)))
                {
                    errors[index]["string"] = pair[1].Trim().Trim('"');
                }
            }
            return errors;
        }

        /// <summary>BRINFOMAINTENANCE and BRINFOMAINTENANCE2 of an INFO BRMAINTENANCE answer, as hex.</summary>
        public static Tuple<string, string> AnalysisBrMaintenanceInfo(string answer)
        {
            var values = ToDictionary(answer);
            values.TryGetValue("BRINFOMAINTENANCE", out var first);
            values.TryGetValue("BRINFOMAINTENANCE2", out var second);
            return new Tuple<string, string>(ToHexStringFormat(first ?? string.Empty), ToHexStringFormat(second ?? string.Empty));
        }

        /// <summary>Whether MAIN was found, and the main and sub firmware versions of an INFO BRFIRMWARE answer.</summary>
        public static (bool, string, string) AnalysisBrFirmware(string[] lines)
        {
            string main = null, sub = null;
            foreach (var pair in lines.Where(x => x.Contains("=")).Select(x => x.Split(new[] { '=' }, 2)))
            {
                var key = pair[0].Trim().ToUpperInvariant();
                var value = pair[1].Trim().Trim('"');
                if (key.StartsWith("MAIN", StringComparison.Ordinal) && main == null)
                {
                    main = value;
                }
                else if (key.StartsWith("SUB", StringComparison.Ordinal) && sub == null)
                {
                    sub = value;
                }
            }
            return (main != null, main ?? string.Empty, sub ?? string.Empty);
        }

        /// <summary>The value lines of an answer, joined.</summary>
        public static string GetReadbackString(byte[] answer)
        {
            return string.Concat(ValueLines(Encoding.UTF8.GetString(answer ?? new byte[0])).Select(x => x.Trim('"')));
        }

        /// <summary>The "KEY=VALUE" lines of an answer (values unquoted); the first of a key wins.</summary>
        public static Dictionary<string, string> ConvertDictionary(byte[] answer)
        {
            return ToDictionary(Encoding.UTF8.GetString(answer ?? new byte[0]));
        }

        private static List<KeyValuePair<string, string>> Pairs(string answer)
        {
            return ValueLines(answer).Where(x => x.Contains("=")).Select(x => x.Split(new[] { '=' }, 2))
                .Select(x => new KeyValuePair<string, string>(x[0].Trim(), x[1].Trim().Trim('"'))).ToList();
        }

        private static Dictionary<string, string> ToDictionary(string answer)
        {
            var dictionary = new Dictionary<string, string>();
            foreach (var pair in Pairs(answer).Where(x => !dictionary.ContainsKey(x.Key)))
            {
                dictionary.Add(pair.Key, pair.Value);
            }
            return dictionary;
        }

        /// <summary>Hex text without separators, upper case ("0a-1b" gives "0A1B").</summary>
        public static string ToHexStringFormat(string hex)
        {
            return new string((hex ?? string.Empty).Where(Uri.IsHexDigit).ToArray()).ToUpperInvariant();
        }

        /// <summary>The text that the hex digits of an answer's value lines stand for.</summary>
        public static string ConvHexString(string answer)
        {
            var hex = ToHexStringFormat(string.Concat(ValueLines(answer).Select(x => x.Contains("=") ? x.Split(new[] { '=' }, 2)[1] : x)));
            var bytes = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>The text of a PML value read as hex (PmlWrapper gives untyped values as hex); empty when missing.</summary>
        public static string ConvertAsciiStringData(Dictionary<string, string> values, string oid)
        {
            if (values == null || !values.TryGetValue(oid, out var hex) || hex == null)
            {
                return string.Empty;
            }
            hex = ToHexStringFormat(hex);
            return new string(Enumerable.Range(0, hex.Length / 2).Select(i => (char)Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray());
        }

        /// <summary>A PML value as a number (its text, or its hex bytes big-endian); -1 when missing.</summary>
        public static int ConvertIntData(Dictionary<string, object> values, string oid)
        {
            if (values == null || !values.TryGetValue(oid, out var value) || value == null)
            {
                return -1;
            }
            if (value is int number)
            {
                return number;
            }
            var hex = ToHexStringFormat(value.ToString());
            return hex.Length == 0 ? -1 : Enumerable.Range(0, hex.Length / 2).Aggregate(0, (n, i) => (n << 8) | Convert.ToByte(hex.Substring(i * 2, 2), 16));
        }

        /// <summary>
        /// The kind of printer an INFO ID answer names: Mfc for a multi-function model (MFC/DCP),
        /// ML for another printer; NONE without a model.
        /// </summary>
        public static ModelType GetModelType(byte[] answer)
        {
            var model = AnalysisDinquire(Encoding.UTF8.GetString(answer ?? new byte[0]));
            if (model.Length == 0)
            {
                return ModelType.NONE;
            }
            return model.Contains("MFC") || model.Contains("DCP") ? ModelType.Mfc : ModelType.ML;
        }

        private static PjlData ToPjlData(PjlIdContents.PjlId id, byte[] readBack)
        {
            readBack = readBack ?? new byte[0];
            return new PjlData(id)
            {
                ResultByteData = readBack,
                ResultData = Encoding.UTF8.GetString(readBack),
                ResultHexData = BitConverter.ToString(readBack).Replace("-", string.Empty),
            };
        }
    }
}

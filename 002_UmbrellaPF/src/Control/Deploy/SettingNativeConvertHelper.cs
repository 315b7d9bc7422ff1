using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Helpers of SettingNativeConverter: the PJL frame a setting package travels in over the print
    /// port, and the device's result codes (also those the web API's dpk status reports).
    /// </summary>
    public static class SettingNativeConvertHelper
    {
        /// <summary>
        /// One package in a PJL frame: UEL, "@PJL DPK" header line with its attributes, the body of
        /// SIZE bytes, UEL. A device answers with the same frame, its ERROR attribute set.
        /// </summary>
        public class PJLWrapper
        {
            private const string Uel = "\u001B%-12345X";
            private const string HeaderStart = "@PJL DPK ";

            public enum PackageCommand
            {
                Read,
                Write,
            }

            public enum RebootSetting
            {
                Auto,
                On,
                Off,
            }

            public enum ErrorType
            {
                ErrorNone,
                DoneWithSomeUnsupportedItems,
                InvalidPassword,
                EncDecError,
                AttributeError,
                PjlUelNotFound,
                HeaderError,
                DataError,
                UnpackError,
                InvalidDataSize,
                PrinterBusy,
                MemoryError,
                FileAccessError,
                Unknown,
                /// <summary>
                /// None is only another name for ErrorNone, so lookups by value treat the two as
                /// one.
                /// </summary>
                None = ErrorNone,
            }

            /// <summary>The device's result codes by number.</summary>
            public static readonly Dictionary<int, ErrorType> ErrorDic = new Dictionary<int, ErrorType>
            {
                { 0, ErrorType.ErrorNone },
                { 1, ErrorType.DoneWithSomeUnsupportedItems },
                { 2, ErrorType.AttributeError },
                { 3, ErrorType.DataError },
                { 4, ErrorType.InvalidPassword },
                { 5, ErrorType.EncDecError },
                { 6, ErrorType.UnpackError },
                { 7, ErrorType.HeaderError },
                { 8, ErrorType.InvalidDataSize },
                { 9, ErrorType.PrinterBusy },
                { 10, ErrorType.MemoryError },
                { 11, ErrorType.FileAccessError },
                { 12, ErrorType.PjlUelNotFound },
            };

            public bool IsArchived { get; set; }

            public bool IsEncrypted { get; set; }

            public PackageCommand Command { get; set; }

            public RebootSetting Reboot { get; set; }

            public byte[] ContentBody { get; set; } = new byte[0];

            public ErrorType Error { get; set; } = ErrorType.ErrorNone;

            public Task<byte[]> WrapPackageToByteArray()
            {
                // Error must be a value ErrorDic holds. Unknown has no code, and for it First
                // throws InvalidOperationException.
                var code = ErrorDic.First(e => e.Value == Error).Key;
                // For example, a 49-byte body to write, encrypted, with automatic reboot and no
                // error gives the line "@PJL DPK COMMAND=WRITE ARCHIVED=0 ENCRYPTED=1 REBOOT=AUTO
                // ERROR=0 SIZE=49". It follows the UEL and a bare "@PJL" line.
                var header = string.Format(CultureInfo.InvariantCulture, "{0}{1}@PJL\r\n{2}COMMAND={3} ARCHIVED={4} ENCRYPTED={5} REBOOT={6} ERROR={7} SIZE={8}\r\n",
                    Uel, "", HeaderStart, Command.ToString().ToUpperInvariant(), IsArchived ? 1 : 0, IsEncrypted ? 1 : 0,
                    Reboot.ToString().ToUpperInvariant(), code, ContentBody.Length);
                var bytes = Encoding.ASCII.GetBytes(header).Concat(ContentBody).Concat(Encoding.ASCII.GetBytes(Uel)).ToArray();
                return Task.FromResult(bytes);
            }

            /// <summary>Reads a frame; what is wrong with it is told by Error.</summary>
            public static PJLWrapper FromByteArray(byte[] data)
            {
                var wrap = new PJLWrapper();
                // ASCII turns each byte into one char, so indexes into text are also byte indexes
                // into data.
                var text = Encoding.ASCII.GetString(data ?? new byte[0]);
                var start = text.IndexOf(HeaderStart, StringComparison.Ordinal);
                // A frame must both start and end with a UEL. A reply still arriving fails here.
                if (data == null || !text.StartsWith(Uel, StringComparison.Ordinal) || !text.EndsWith(Uel, StringComparison.Ordinal))
                {
                    wrap.Error = ErrorType.PjlUelNotFound;
                    return wrap;
                }
                var end = start < 0 ? -1 : text.IndexOf("\r\n", start, StringComparison.Ordinal);
                if (end < 0)
                {
                    wrap.Error = ErrorType.HeaderError;
                    return wrap;
                }
                // Attributes are space-separated NAME=VALUE pairs. A token without exactly one "="
                // is dropped.
                var attributes = text.Substring(start + HeaderStart.Length, end - start - HeaderStart.Length)
                    .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(a => a.Split('='))
                    .Where(a => a.Length == 2)
                    .ToDictionary(a => a[0], a => a[1]);
                if (!attributes.TryGetValue("SIZE", out var sizeText) || !int.TryParse(sizeText, out var size)
                    || !attributes.TryGetValue("ERROR", out var codeText) || !int.TryParse(codeText, out var code)
                    || !Enum.TryParse(attributes["COMMAND"], true, out PackageCommand command)
                    || !Enum.TryParse(attributes["REBOOT"], true, out RebootSetting reboot))
                {
                    wrap.Error = ErrorType.HeaderError;
                    return wrap;
                }
                // The body starts right after the header's CRLF. For example, with 100 bytes and
                // the CRLF at 40, the body starts at 42, and SIZE must be 100 - 42 - Uel.Length.
                var bodyStart = end + 2;
                if (data.Length - bodyStart - Uel.Length != size)
                {
                    wrap.Error = ErrorType.InvalidDataSize;
                    return wrap;
                }
                wrap.Command = command;
                wrap.Reboot = reboot;
                // Only "1" sets a flag. Any other value or a missing attribute reads as false.
                wrap.IsArchived = attributes.TryGetValue("ARCHIVED", out var archived) && archived == "1";
                wrap.IsEncrypted = attributes.TryGetValue("ENCRYPTED", out var encrypted) && encrypted == "1";
                wrap.ContentBody = data.Skip(bodyStart).Take(size).ToArray();
                // Codes outside ErrorDic, such as 13 or -1, read as Unknown.
                wrap.Error = ErrorDic.TryGetValue(code, out var error) ? error : ErrorType.Unknown;
                return wrap;
            }

            /// <summary>Whether a reply has come in whole: its header's SIZE of body and the closing UEL.</summary>
            public static bool IsEndOfData(byte[] received)
            {
                var wrap = FromByteArray(received);
                // A missing closing UEL or a size that does not yet match means more bytes are
                // due. Any other error means the frame is whole but faulty, so reading stops.
                return wrap.Error != ErrorType.PjlUelNotFound && wrap.Error != ErrorType.InvalidDataSize;
            }
        }
    }
}

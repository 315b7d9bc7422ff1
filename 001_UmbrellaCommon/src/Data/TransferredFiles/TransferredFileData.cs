/*
 * Decodes one fixed-layout record, given as a hex string, into a transferred file's key, size,
 * date, file name and database name. Any parse failure is logged, and properties not yet assigned
 * keep their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.Common.Data.TransferredFiles
{
    public class TransferredFileData
    {
        public FileType FileType { get; set; }
        public int Key { get; set; }

        public string FileName { get; set; } = string.Empty;

        public string DbName { get; set; } = string.Empty;

        public DateTimeOffset Date { get; set; }

        public int Size { get; set; }

        public TransferredFileData(string hexStr, FileType fileType)
        {
            try
            {
                List<byte> bytes = new List<byte>();
                // Two hex digits make one byte; an odd trailing digit is ignored, and a non-hex
                // digit throws into the catch below.
                for (int i = 0; i < hexStr.Length / 2; i++)
                {
                    bytes.Add(Convert.ToByte(hexStr.Substring(i * 2, 2), 16));
                }

                var intData = bytes.ToArray();

                this.FileType = fileType;

                // Bytes 0–1, little-endian: "3412" becomes 0x1234, which is 4660.
                Key = Convert.ToInt32(String.Join("", intData.Skip(0).Take(2).Reverse().Select(d => String.Format("{0:X2}", d)).ToArray()), 16);

                // Bytes 2–5, little-endian, times 0.001 with Math.Round's default to-even
                // rounding: 1500 gives 2, and 2500 also gives 2.
                Size = (int)Math.Round(Convert.ToInt32(String.Join("", intData.Skip(2).Take(4).Reverse().Select(d => String.Format("{0:X2}", d)).ToArray()), 16) * 0.001);

                // Bytes 6–13 hold a Windows file time converted to local time; fewer than 8 bytes
                // here makes BitConverter throw.
                Date = DateTime.FromFileTime(BitConverter.ToInt64((intData.Skip(6).Take(8).ToArray()), 0));

                // Bytes 14–29, and 30–45 below, hold UTF-8 names; every zero byte is dropped, not
                // only trailing padding.
                FileName = Encoding.UTF8.GetString(intData.Skip(14).Take(16).Where(x => x != (byte)0).ToArray());

                DbName = Encoding.UTF8.GetString(intData.Skip(30).Take(16).Where(x => x != (byte)0).ToArray());

            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.TransferredFilesExport, $"[TransferFileData] Invalid data exists. HexStr: {hexStr}, FileType: {fileType}, ErrorMsg: {e.Message}");
            }
        }
    }
}

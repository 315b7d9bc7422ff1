/*
 * Packs a client application log into a zipped JSON blob with limits on line count and size, and
 * unpacks such blobs back into a log object. CreateNormalizedClientLog trims the line list,
 * serializes the whole object through JsonUtil and zips it with ConvertToZip. If the zip is still
 * too big, it replaces the lines with one marker line and zips again. The zip holds one entry
 * named by LogFile, which CovertToRawString looks up on the way back before ConvertZipToClientLog
 * deserializes the text. Zip and unzip failures are logged and turned into empty results rather
 * than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.Common.Util
{
    public class ClientLogUtil
    {
        private const string LogFile = "log.txt";

        private const int MaxLogLines = 1000;
        /// <summary>
        /// Size limit in bytes, 65 * 1024 = 66560, compared against the compressed zip output
        /// rather than the JSON text.
        /// </summary>
        private const int MaxEntitySize = 65 * 1024;


        /// <summary>
        /// Changes clientLog.ClientLog in place while normalizing, so the caller's object ends up
        /// holding the trimmed or replaced lines.
        /// </summary>
        public static byte[] CreateNormalizedClientLog(ClientApplicationLog clientLog)
        {
            string LogMessage(string message) // Client Log FormatÏóÇÏôÄ ÏñºÎùºÏù∏
            {
                // Marker lines copy the shape of existing ones by taking the first tab-separated
                // field of the first log line; with no lines or no tab in that line, the bare
                // message is returned.
                var existLogSplitted = clientLog.ClientLog.FirstOrDefault()?.Split('\t');
                if (existLogSplitted == null || existLogSplitted.Length == 1)
                {
                    return message;
                }

                return existLogSplitted[0] + "\t[BraleNix.Service.exe]\tDEBUG\tAzure\t" + message;
            }

            //Ë°åÊï∞‰∏äÈôêË∂ÖÈÅéÂØæÁ≠ñ
            if (clientLog.ClientLog.Count >= MaxLogLines)
            {
                var first990 = clientLog.ClientLog.Take(MaxLogLines - 10).ToList();
                first990.Add(LogMessage($"*** ClientLog Lines are more than {MaxLogLines} lines. For more information, please check the client application log. ***"));
                var last10 = clientLog.ClientLog.Skip(clientLog.ClientLog.Count - 10).Take(10).ToList();
                clientLog.ClientLog = first990.Concat(last10).ToList();
            }

            //ÂúßÁ∏ÆÂâç„ÅÆClientLog„Çµ„Ç§„Ç∫‰∏äÈôêË∂ÖÈÅéÂØæÁ≠ñ
            var logData = ConvertToZip(JsonUtil.Serialize(clientLog));

            // An empty array from a failed zip has length 0 and is returned as it is.
            if (logData.Length > MaxEntitySize)
            {
                clientLog.ClientLog = new List<string>
                {
                    LogMessage("*** ClientLog Size is too large. For more information, please check the client application log. ***")
                };

                // Only the single marker line remains at this point, and this second result is
                // returned without another size check.
                logData = ConvertToZip(JsonUtil.Serialize(clientLog));
            }

            return logData;
        }

        public static byte[] ConvertToZip(string str)
        {
            try
            {
                using (var outStream = new MemoryStream())
                using (var inStream = new MemoryStream())
                using (var writer = new StreamWriter(inStream))
                using (var zip = new ZipFile(Encoding.UTF8))
                {
                    writer.Write(str);
                    writer.Flush();
                    // Rewinds after flushing so the zip entry reads the written text from its
                    // start; without it the entry would get no data.
                    inStream.Position = 0;
                    zip.AddEntry(LogFile, inStream);
                    // Saving reads from inStream, so it has to run inside the using block while
                    // that stream is still open.
                    zip.Save(outStream);
                    return outStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, ex.Message);
                return Array.Empty<byte>();
            }
        }

        public static string CovertToRawString(byte[] zippedBinary)
        {
            try
            {
                using (var outStream = new MemoryStream())
                using (var inStream = new MemoryStream(zippedBinary))
                using (var zip = ZipFile.Read(inStream, new ReadOptions { Encoding = Encoding.UTF8 }))
                {
                    // Entries with any other name are ignored; a missing entry yields an empty
                    // string, as does any exception while reading.
                    var target = zip.FirstOrDefault(x => x.FileName == LogFile);
                    if (target == null)
                    {
                        return string.Empty;
                    }

                    target.Extract(outStream);
                    // Rewinds the extracted data so the reader starts at the beginning.
                    outStream.Position = 0;
                    using (var reader = new StreamReader(outStream))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(LogCategory.Azure, ex.Message);
                return string.Empty;
            }
        }

        public static ClientApplicationLog ConvertZipToClientLog(byte[] zippedBinary, string tableName, string instantTaskId)
        {
            // A null blob gives an empty log object; a null result from deserialization gives the
            // same after a warning naming the table and task id.
            if (zippedBinary == null)
            {
                return new ClientApplicationLog();
            }

            var deserialized = JsonUtil.Deserialize<ClientApplicationLog>(CovertToRawString(zippedBinary));
            if (deserialized == null)
            {
                Logger.Warn(LogCategory.Azure, "ClientApplicationLog : Deserialize Failed. Table名 : " + tableName + " , InstantTaskId : " + instantTaskId);

                return new ClientApplicationLog();
            }

            return deserialized;
        }
    }
}

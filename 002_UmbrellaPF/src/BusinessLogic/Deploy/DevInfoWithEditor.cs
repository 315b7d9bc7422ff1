/*
 * Keeps editor device data in two process-wide blocking collections and offers in-memory gzip
 * helpers for file bytes. GetEditAfterData looks for one device's entry by taking items from the
 * after-edit collection and putting back the ones that do not match. All three methods log a
 * caught exception and return null instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.PF.BusinessLogic.Deploy
{

    public class DevInfoWithEditor
    {
        /// <summary>
        /// Capacity is one, so an Add blocks while an entry is still waiting to be taken.
        /// </summary>
        public static BlockingCollection<EditorDevInfo> EditBefore = new BlockingCollection<EditorDevInfo>(1);
        public static BlockingCollection<EditorDevInfo> EditAfter = new BlockingCollection<EditorDevInfo>();
        public static EditorDevInfo GetEditAfterData(string machineId)
        {
            try
            {
                // The default store is a FIFO queue, so a rejected item is taken from the front
                // and re-added at the back, and the matching item stays removed. For example,
                // searching [A, B, C] for C: A is rotated to give [B, C, A], B is rotated, and
                // then C is returned.
                EditAfter.TryTake(out var editorDevInfo);
                if(editorDevInfo.DeviceId == machineId)
                {
                    return editorDevInfo;
                }
                else
                {
                    EditAfter.Add(editorDevInfo);
                    // Each take is paired with an add, so Count stays fixed and the loop visits
                    // every queued item once.
                    for(int i = 0; i < EditAfter.Count; i++)
                    {
                        EditAfter.TryTake(out var inEditDevInfo);
                        if(inEditDevInfo.DeviceId == machineId)
                        {
                            return inEditDevInfo;
                        }
                        EditAfter.Add(inEditDevInfo);
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.System, e.Message);
            }
            return null;
        }
        public static byte[] FileDataDecompression(byte[] fileBytes)
        {
            try
            {
                using(var fileMs = new MemoryStream(fileBytes))
                {
                    using (var gzipStream = new GZipStream(fileMs, CompressionMode.Decompress)) 
                    {
                        using(var downloadMsToZip = new MemoryStream())
                        {
                            // The whole decompressed content is held in memory, and input that is
                            // not gzip makes this read throw into the catch.
                            gzipStream.CopyTo(downloadMsToZip);
                            return downloadMsToZip.ToArray();
                        }
                    }                        
                }
            }
            catch(Exception e)
            {
                Logger.Error(LogCategory.System, e.Message);
            }
            return null;
        }
        public static async Task<byte[]> FileDataToZipAsync(byte[] fileBytes)
        {
            try
            {
                using(var downloadMsToZip = new MemoryStream())
                {
                    using (var gzipStream = new GZipStream(downloadMsToZip, CompressionMode.Compress))
                    {
                        await gzipStream.WriteAsync(fileBytes, 0, fileBytes.Length, CancellationToken.None).ConfigureAwait(false);                            
                    }
                    // The gzip stream is disposed first so that its final block and footer are
                    // written. ToArray still works on the MemoryStream after that disposal has
                    // closed it.
                    return downloadMsToZip.ToArray();
                }                    
            }
            catch(Exception e)
            {
                Logger.Error(LogCategory.System, e.Message);
            }
            return null;
        }

    }
}

/*
 * Downloads a printer icon for each Brother model in a device list that has no PNG saved yet, and
 * saves it under the user image folder with the model name as the file name. GetModelPictures
 * reads the saved file names and picks the unsaved models. It starts one GetModelPicture task per
 * model, and all of them share a semaphore sized by the configured connection maximum.
 * GetModelPicture passes that model's devices whose communication type is None to GetPicture, one
 * at a time, until one succeeds. GetPicture asks the device over SNMP for an icon path or uses a
 * fixed path, downloads the bytes over http or https, and saves them as PNG once IsInsidePicFolder
 * accepts the target path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.Common.Util.Http;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Protocol.Snmp;

namespace Umbrella.PF.BusinessLogic.Discovery
{
    public static class DevicePicture
    {
        #region Variable

        /// <summary>
        /// Icon path appended to the device IP when SNMP returns no usable path.
        /// </summary>
        private static readonly string PrinterPicUrl = @"/ipp/printer-icons-128.png";

        /// <summary>
        /// Saved model names are recovered by stripping this prefix from the paths
        /// Directory.GetFiles returns, so it must match their form exactly.
        /// </summary>
        public static string PicFolder = AppInfo.UserFolder + "\\" + "img" + "\\";
        /// <summary>
        /// SNMP OID whose non-empty string value replaces PrinterPicUrl as the icon path.
        /// </summary>
        public const string BrPrinterIconsUrl = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.59.2.1.3.1";

        #endregion Variable

        /// <summary>
        /// デバイスの写真がない場合に写真取得
        /// </summary>
        /// <param name="deviceList">デバイス一覧</param>
        public static async Task<bool> GetModelPictures(List<DeviceData> deviceList, ConfigurationControl config,CancellationToken? token = null)
        {
            if (!Directory.Exists(PicFolder))
            {
                Directory.CreateDirectory(PicFolder);
            }
            //保存済み機種一覧を取得
            var files = Directory.GetFiles(PicFolder, "*.png", SearchOption.AllDirectories);
            // A saved file "<PicFolder>ModelX.png" becomes "ModelX". A file in a subfolder keeps
            // its subpath, such as "sub\ModelX", so it matches no model name.
            List<string> savedDev = [.. files.Select(x => x.Replace(PicFolder, string.Empty).Replace(".png", string.Empty))];
            Logger.Debug(LogCategory.ConnectionTest, $"GetModelPicturesSaveModelsCount:{savedDev.Count}");
            //未保存の自社機種一覧
            var newModels = deviceList.Where(x => !savedDev.Contains(x.ModelName) && x.DeviceMaker == DeviceMaker.Brother).Select(x => x.ModelName).Distinct().ToList();

            Logger.Debug(LogCategory.ConnectionTest, $"GetModelPicturesCount:{newModels.Count}");
            newModels.ForEach(x => { Logger.Debug(LogCategory.ConnectionTest, $"GetModel:" + x.ToString(System.Globalization.CultureInfo.InvariantCulture)); });
            // Nothing to fetch counts as success.
            if (!newModels.Any())
            {
                return true;
            }

            var tasks = new List<Task<bool>>();
            var concurrency = config.SectionPreferences.ConnectionMax; // 同時実行数を設定
            // Caps how many models download at once. ConnectionMax must be positive, because
            // SemaphoreSlim rejects a maximum count of zero or less.
            using (SemaphoreSlim semaphore = new SemaphoreSlim(concurrency, concurrency))
            {
                foreach (var model in newModels)
                {
                    tasks.Add(GetModelPicture(model, deviceList, config.SectionSnmp.ConvertToSnmpConfig(), semaphore, token));
                }
                // WhenAny over the single WhenAll task finishes only when every per-model task has
                // finished. Its Result is then the array of their booleans.
                var result = await Task.WhenAny(Task.WhenAll(tasks.ToArray())).ConfigureAwait(false);
                // True only when every new model got a picture saved.
                return !newModels.Any() || result.Result.All(x => x);
            }
        }

        /// <summary>
        /// モデルごとにIPがないものにIPをふって写真取得
        /// </summary>
        private static async Task<bool> GetModelPicture(string modelName, List<DeviceData> deviceList, SnmpConfig snmpCfg, SemaphoreSlim semaphore, CancellationToken? token = null)
        {
            try
            {
                // The finally block releases this slot on every return path, including the early
                // false returns.
                await semaphore.WaitAsync();
                if (string.IsNullOrEmpty(modelName))
                {
                    return false;
                }
                //一つでもそのモデルがない場合は返却
                if (deviceList.All(x => x.ModelName != modelName))
                {
                    // A model that no device in the list carries yields false.
                    return false;
                }
                //IPがあるものがあれば処理しない
                if (deviceList.All(x => x.ModelName == modelName && x.CommunicationType != CommunicationType.None))
                {
                    // This holds only when every device in the whole list has this model and a
                    // communication type other than None. With two models in the list it is false,
                    // and processing continues.
                    return false;
                }
                // If no device qualifies, the loop is skipped and the method returns false.
                List<DeviceData> devs = [.. deviceList.Where(x => x.ModelName == modelName && x.CommunicationType == CommunicationType.None)];
                foreach (var dev in devs)
                {
                    var result = (await GetPicture(dev, snmpCfg, token).ConfigureAwait(false)).Item2;
                    Logger.Debug(LogCategory.ConnectionTest, $"{dev.Ip},{dev.ModelName}: {result}");
                    if (result)
                    {
                        // The first saved picture ends the search, so the remaining devices are
                        // not tried.
                        return true;
                    }
                }
                return false;
            }
            finally
            {
                semaphore.Release();
            }

        }

        /// <summary>
        /// urlから写真を取得して機種名でファイル名をつけて保存
        /// </summary>
        private static async Task<(DeviceData, bool)> GetPicture(DeviceData dev, SnmpConfig snmpCfg, CancellationToken? token = null)
        {
            try
            {
                if (string.IsNullOrEmpty(dev.Ip))
                {
                    return (dev, false);
                }

                //上から優先; null | 0：OFF | 1：ON 「EWS 証明書使用有無」(Bit[1])
                string urlProtocol = "http://";
                // Https is used only when the SSL port flag is 1 and the regular port flag is not
                // 1. For example, SSL 1 with regular null gives https, while SSL 1 with regular 1
                // gives http.
                if (dev.BrEwsSslPortEnable == 1 && dev.BrEwsRegularPortEnable != 1)
                {
                    urlProtocol = "https://";
                }

                string url = dev.Ip + PrinterPicUrl;
                using (SnmpManagerWrapper snmp = new SnmpManagerWrapper(snmpCfg))
                {
                    // A status of 0 with a non-empty string is taken as a device-supplied icon
                    // path.
                    var result = await snmp.Get(dev.Ip, DevicePicture.BrPrinterIconsUrl).ConfigureAwait(false);
                    if (result.Item1 == 0 && !string.IsNullOrEmpty(result.Item2.StringValue))
                    {
                        url = dev.Ip + result.Item2.StringValue;

                    }
                }
                url = urlProtocol + url;
                ServerCommunicator communicator = new ServerCommunicator();
                var bytes = await communicator.DownloadAsyncByByteArrayForPngImageAsync(url, null, token, true).ConfigureAwait(false);
                if (bytes == null || bytes.Length == 0) return (dev, false);

                System.Drawing.ImageConverter converter = new System.Drawing.ImageConverter();
                // Bytes that don't decode to an Image return false, and a decoding exception falls
                // to the catch.
                if (converter.ConvertFrom(bytes) is System.Drawing.Image image)
                {
                    string picPath = PicFolder + dev.ModelName + ".png";
                    // The model name comes from device data and could contain path segments, so
                    // paths that resolve outside the folder are refused.
                    if (!IsInsidePicFolder(picPath))
                    {
                        return (dev, false);
                    }
                    image.Save(picPath, System.Drawing.Imaging.ImageFormat.Png);
                    return (dev, true);
                }
                else
                {
                    return (dev, false);
                }
            }
            catch (Exception)
            {
                // Any SNMP, download, decode or save failure becomes false, so GetModelPicture can
                // move on to the next device.
                return (dev, false);
            }
        }

        /// <summary>
        /// パスが写真フォルダ内にあるか確認
        /// </summary>
        private static bool IsInsidePicFolder(string path)
        {
            string baseFull = Path.GetFullPath(PicFolder);
            // The trailing separator keeps a sibling folder such as "img2" from passing the prefix
            // test for "img".
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            // Both paths are fully resolved first, so ".." segments are collapsed before the
            // case-insensitive prefix comparison.
            return Path.GetFullPath(path).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
    }

}

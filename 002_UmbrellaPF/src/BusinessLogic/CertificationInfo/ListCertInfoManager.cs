/*
 * Gathers certificate information from many devices at once, with a semaphore limiting how many
 * device queries run together. Each device's reply becomes a certificate record paired with a
 * status code. ListCertInfoAsync runs the gather using the configured parallel limit and
 * repackages each pair as a ManageCertCallbackResult for the caller. WriteCsv stands apart from
 * the other two methods: it writes chosen public properties of any objects as delimited text with
 * a readable header.
 */
namespace Umbrella.PF.BusinessLogic.CertificationInfo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Umbrella.Common.Data.ConfigurationControl;
    using Umbrella.Common.Data.Deploy;
    using Umbrella.Common.Data.Device;
    using Umbrella.Common.Data.Log;
    using Umbrella.Common.Data.Result;
    using Umbrella.Common.Deployment;
    using Umbrella.Common.Log;
    using Umbrella.Common.Util;
    using Umbrella.PF.Control.CertificationInfo;
    using Umbrella.PF.Control.Deploy;


    public static class ListCertInfoManager
    {
        #region PRIVATE METHODS

        /// <summary>
        /// Starts one task per device and waits for them all, returning a record and status per
        /// device. A device whose query throws still gets an entry, with an empty certificate list.
        /// </summary>
        internal async static Task<List<(CertificationInfoOnDevice certInfoOnDevice, CallbackResult callbackResult)>> GetCertInfoOnMultiDeviceAsync(IEnumerable<DeviceData> deviceDataList, string devicePassword, bool bUseNodeName = true, int maxParallelCount = 20, CertificateType certificateType=CertificateType.Client)
        {
            // The initial and maximum counts are equal, so at most maxParallelCount devices are
            // queried at a time: with 50 devices and the default 20, 30 wait for a free slot.
            SemaphoreSlim semaphore = new SemaphoreSlim(maxParallelCount, maxParallelCount);

            // Task.WhenAll returns results in input order, so the list lines up with
            // deviceDataList.
            return (await Task.WhenAll(deviceDataList.Select(async deviceData =>
            {
                var callbackResult = CallbackResult.NG;
                string jString = null;

                try
                {
                    await semaphore.WaitAsync().ConfigureAwait(false);
                    await Task.Delay(1).ConfigureAwait(false);
                    var result = await CertificationInfoTask.GetCertInfoAsync(deviceData.Ip, devicePassword, certificateType: certificateType).ConfigureAwait(false);
                    jString = result.jString;
                    var warningInfoList = result.settingErrorInfoList;
                    // Only the first warning decides the result; a type not listed stays NG, and
                    // no warning at all is a success.
                    if((warningInfoList != null) && (warningInfoList.Count != 0) && ( warningInfoList.First() != null))
                    {
                        switch (warningInfoList.First().Type)
                        {
                            case SettingErrorInfo.ErrorType.PasswordLock: callbackResult = CallbackResult.PasswordLock; break;
                            case SettingErrorInfo.ErrorType.TargetNotFound: callbackResult = CallbackResult.TargetNotFound; break;
                            case SettingErrorInfo.ErrorType.InvalidPassword: callbackResult = CallbackResult.InvalidPassword; break;
                            case SettingErrorInfo.ErrorType.InvalidDevice: callbackResult = CallbackResult.InvalidDevice; break;
                            case SettingErrorInfo.ErrorType.DeviceBusy: callbackResult = CallbackResult.DeviceBusy; break;
                            case SettingErrorInfo.ErrorType.DeviceInternalError: callbackResult = CallbackResult.DeviceInternalError; break;
                            default: break;
                        }
                    }
                    else
                    {
                        callbackResult = CallbackResult.Success;
                    }
                }
                catch (Exception)
                {
                    // Any exception from the query is reported as TargetNotFound. jString stays
                    // null, so the record below falls back to an empty list.
                    callbackResult = CallbackResult.TargetNotFound;
                }
                finally
                {
                    // Releasing in finally frees the slot even after a failure, so the waiting
                    // devices still run.
                    semaphore.Release();
                }

                // If deserialization yields null, a record with an empty list takes its place, so
                // later conversion gets a list to walk.
                var devicePanel = JsonUtil.Deserialize<CertificationInfoOnDevice>(jString) ?? new CertificationInfoOnDevice
                {
                    CertInfoForDeviceList = new List<CertificationInfoForDevice>()
                };

                // The device is attached after parsing, so every record names the device it came
                // from. ListCertInfoAsync reads MachineId from it.
                devicePanel.DeviceData = deviceData;

                return (certInfoOnDevice: devicePanel, callbackResult: callbackResult);

            })).ConfigureAwait(false)).ToList();
        }

        public async static Task<List<ManageCertCallbackResult>> ListCertInfoAsync(ConfigurationControl config, List<DeviceData> deviceDataList, string password, int period, CertificateType certificateType = CertificateType.Client)
        {
            Logger.Inform(LogCategory.Control, $"{nameof(ListCertInfoManager)}() start.");
            Console.WriteLine("");
            Console.WriteLine("Gathering certificates information from devices...");
            var listCertInfoResultList = new List<ManageCertCallbackResult>();
            // The parallel limit comes from configuration (InstantTaskMax) rather than the default
            // of 20.
            var taskResultOnDeviceList = await GetCertInfoOnMultiDeviceAsync(deviceDataList, password, maxParallelCount: config.SectionPreferences.InstantTaskMax, certificateType: certificateType).ConfigureAwait(false);
            listCertInfoResultList.AddRange(taskResultOnDeviceList.Select(deviceCertInfo => new ManageCertCallbackResult
            {
                MachineId = deviceCertInfo.certInfoOnDevice.DeviceData.MachineId,
                DeviceData = deviceCertInfo.certInfoOnDevice.DeviceData,
                CertInfoToDeployList = CertificationInfoOnDevice.ConvertToCertInfoToDeployList(deviceCertInfo.certInfoOnDevice, period, false),
                Result = deviceCertInfo.callbackResult
            }));
            Logger.Inform(LogCategory.Control, $"{nameof(ListCertInfoManager)}() end.");
            return listCertInfoResultList;
        }

        /// <summary>
        /// 出力オプションで選択した項目一覧をCSV形式で出力します。
        /// </summary>
        /// <param name="filePath">出力先ファイルパス</param>
        /// <param name="data">出力対象のデバイス情報リスト</param>
        /// <param name="selectedProperties">出力項目</param>
        /// <param name="delim">CSVの区切り文字オプション</param>
        public static void WriteCsv<T>(string filePath, IEnumerable<T> data, string[] selectedProperties, string delim="comma")
        {
            // 区切り文字を取得
            string delimiter = CsvDelims.ConvertSubOptionValueToCsvDelimiter(delim);

            // ヘッダー行
            string header = string.Join(delimiter, selectedProperties.Select(title =>
            {
                // Splits camel case by putting a space before an uppercase letter that follows a
                // non-uppercase one. "IpAddress" becomes "Ip Address", while a run such as "URL"
                // is left joined.
                var words = string.Concat(title.Select((c, i) => i > 0 && char.IsUpper(c) && !char.IsUpper(title[i - 1]) ? $" {c}" : c.ToString()));
                // Words of two letters or fewer are uppercased, so "Ip Address" ends as "IP
                // Address" and "Machine Id" as "Machine ID".
                words = string.Join(" ", words.Split(' ').Select(word => word.Length <= 2 ? word.ToUpper() : word));
                return words;
            }));

            // データ行
            var rows = data.Select(item =>
            {
                // Properties are looked up by exact name on T. A name that matches no property, or
                // a null value, gives an empty cell rather than an error.
                var row = selectedProperties.Select(prop => typeof(T).GetProperty(prop)?.GetValue(item)?.ToString() ?? "");
                return string.Join(delimiter, row);
            });

            // ファイル書き込み
            try
            {
                // The rows are built lazily, so any failure while reading values also happens here
                // and is wrapped like a write failure.
                System.IO.File.WriteAllLines(filePath, new[] { header }.Concat(rows));
            }
            catch (Exception ex)
            {
                throw new Exception("File write error.", ex);
            }
        }
        #endregion
    }
}

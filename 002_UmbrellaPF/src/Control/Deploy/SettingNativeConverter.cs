/*
 * Builds the bytes sent to a device when applying or reading settings, and turns device replies
 * back into content or SettingData. It handles two ports: the printer port, where payloads are
 * wrapped in a PJL envelope by PJLWrapper, and the Phoenix setting port, where package bytes
 * travel without that envelope. Apply and retrieve share the same builders. They differ in the
 * Read or Write command put into the envelope, and in that apply resets NoVerifyPaths first.
 * Printer-port replies are unwrapped and their error code is mapped into the errors list, while
 * Phoenix replies are passed through, so their data type must come from the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Util.Deploy;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// SettingDataのバイト列にJSONに対する処理を加える
    /// </summary>
    public class SettingNativeConverter : SettingConverter
    {
        // 無条件でUpdateからReadの比較チェックを行わない項目名のリスト（TCP/IPはアプリがうまく書き込んでも再起動で更新反映しないので、項目単位でチェック対象外にして迂回する）
        private static readonly List<string> NoVerifyItems = new List<string>()
        {
            "$.settings.network.wired_network.tcp_ip.ip_address",
            "$.settings.network.wired_network.tcp_ip.subnet_mask",
            "$.settings.network.wired_network.tcp_ip.gateway",

            "$.settings.network.wlan_network.tcp_ip.ip_address",
            "$.settings.network.wlan_network.tcp_ip.subnet_mask",
            "$.settings.network.wlan_network.tcp_ip.gateway"
        };

        public SettingNativeConverter(ConvertOptions convertOptions) : base(convertOptions)
        {
            this.ConvertOptions = convertOptions;
        }

        /// <summary>
        /// The port selects the builder and the command is Write. Any other port throws
        /// NotSupportedException before anything is built.
        /// </summary>
        public override byte[] ConvertForApply(SettingData data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors)
        {
            if (communicationPort == SettingCommunicationPort.PrintPort) // 本家プリンタポートのプロトコル
            {
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] ConvertForApply is called for PrintPort/WinUsbPort").Wait();
                // Takes a fresh copy of the static TCP/IP path list on each call, so later changes
                // to NoVerifyPaths leave NoVerifyItems intact. Retrieve does not assign
                // NoVerifyPaths, so on that path it keeps its earlier value.
                NoVerifyPaths = new List<string>(NoVerifyItems);
                return GetDataToSendToPrintPort(data, SettingNativeConvertHelper.PJLWrapper.PackageCommand.Write, ref errors);
            }
            else if (communicationPort == SettingCommunicationPort.PhoenixSettingPort) // Phoenixポートのプロトコル
            {
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] ConvertForApply is called for Phoenix").Wait();
                NoVerifyPaths = new List<string>(NoVerifyItems);
                return GetDataToSendToPhoenixPort(data, SettingNativeConvertHelper.PJLWrapper.PackageCommand.Write, ref errors);
            }
            else
            {
                throw new NotSupportedException("This data conversion when applying is not currently supported.");
            }
        }
        /// <summary>
        /// Mirrors the apply path, using the same builders but the Read command.
        /// </summary>
        public override byte[] ConvertForRetrieve(SettingData data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors)
        {
            if (communicationPort == SettingCommunicationPort.PrintPort)
            {
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] ConvertForRetrieve is called for PrintPort/WinUsbPort").Wait();
                return GetDataToSendToPrintPort(data, SettingNativeConvertHelper.PJLWrapper.PackageCommand.Read, ref errors);
            }
            else if (communicationPort == SettingCommunicationPort.PhoenixSettingPort) // Phoenixポートのプロトコル
            {
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] ConvertForRetrieve is called for Phoenix").Wait();
                return GetDataToSendToPhoenixPort(data, SettingNativeConvertHelper.PJLWrapper.PackageCommand.Read, ref errors);
            }
            else
            {
                throw new NotSupportedException("This data conversion when retrieving is not currently supported.");
            }
        }

        #region （リトライ手段を持たない）同期実行のためのメソッド

        /// <summary>
        /// 本家プリンタポートでデバイスに送信する必要があるバイトデータを生成する
        /// </summary>
        internal byte[] GetDataToSendToPrintPort(SettingData settingData, SettingNativeConvertHelper.PJLWrapper.PackageCommand ReadOrWrite, ref List<SettingErrorInfo> errors)
        {
            // 不要なホワイトスペースを除去してサイズ削減
            if (settingData.Type == DeployData.DataType.EDPK)
            {
                // The compaction writes back into settingData, so the caller's object holds the
                // re-formatted contents afterwards. EDPK needs the decrypt password to reach the
                // JSON inside. CSV only compacts the JSON copy and leaves the file bytes as they
                // are.
                settingData.SettingFileData.Contents = SettingUtils.FormatJsonInEdpk(settingData.SettingFileData.Contents, settingData.PackageDecryptPassword);
                settingData.SettingJsonData.Contents = SettingUtils.FormatJson(settingData.SettingJsonData, Formatting.None);
            }
            else if (settingData.Type == DeployData.DataType.Archive)
            {
                settingData.SettingFileData.Contents = SettingUtils.FormatJsonInDpk(settingData.SettingFileData.Contents);
                settingData.SettingJsonData.Contents = SettingUtils.FormatJson(settingData.SettingJsonData, Formatting.None);
            }
            else if (settingData.Type == DeployData.DataType.CSV)
            {
                settingData.SettingJsonData.Contents = SettingUtils.FormatJson(settingData.SettingJsonData, Formatting.None);
            }
            // A null or empty encrypt password selects the plain branch, which sends the file
            // bytes either as they are or decrypted. Any other value sends a package from
            // GetPackage, flagged as archived and encrypted.
            if (string.IsNullOrEmpty(settingData.PackageEncryptPassword))
            {
                // デバイスにパスワードが設定されていない場合は暗号化は行わない
                // 本家プリンタポートはアーカイブデータの送信をサポートしている
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] Device password is not set. Send data is not encrypted.").Wait();
                // EDPK and Archive are both marked archived, and only CSV goes out unarchived.
                // IsEncrypted stays false unless the still-encrypted EDPK bytes are forwarded
                // below.
                var isArchived = settingData.Type == DeployData.DataType.Archive || settingData.Type == DeployData.DataType.EDPK;
                var isEncrypted = false;
                byte[] content;
                if (settingData.Type == DeployData.DataType.EDPK)
                {
                    WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] Original setting data is encrypted.").Wait();
                    // Without a decrypt password the EDPK bytes cannot be opened here, so they go
                    // out unchanged and flagged as encrypted.
                    if (string.IsNullOrEmpty(settingData.PackageDecryptPassword))
                    {
                        WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] Package password is not passed. Original setting data should be sent as is.").Wait();
                        // ファイルセクション名がdataJsonでIV情報が無いケースであればデータは既にアーカイブ化済みであり
                        // 再度アーカイブする必要はないので、暗号データをそのまま送る
                        // テスト担当などが操作するコマンドで送信するデータをあらかじめ用意するケースなどがある
                        // そのケースだけここに到達するはずなので、その時だけこのパスを利用する
                        isEncrypted = true;
                        content = settingData.SettingFileData.Contents;
                    }
                    else
                    {
                        WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] Package password is set. Original setting data must be decrypted before send.").Wait();
                        // With a decrypt password the package is decrypted and the plain bytes are
                        // sent with IsEncrypted false. A null result from decryption throws
                        // NotSupportedException rather than adding to errors.
                        var decData = FilePackager.DecryptEdpkData(settingData.SettingFileData.Contents, new FilePackager.EncryptInfo() { Password = settingData.PackageDecryptPassword });
                        if (decData == null)
                        {
                            throw new NotSupportedException("Sorry... This case could not be resolved to predictable solution so far.");
                        }
                        content = decData;
                    }
                }
                else
                {
                    WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] Original setting data is not encrypted. It can be sent as is.").Wait();
                    // Archive and CSV file bytes go out unchanged. Only Archive contents were
                    // compacted above.
                    content = settingData.SettingFileData.Contents;
                }
                // Reboot is Auto on this port for both Read and Write.
                var wrap = new SettingNativeConvertHelper.PJLWrapper { IsArchived = isArchived, IsEncrypted = isEncrypted, Command = ReadOrWrite, Reboot = SettingNativeConvertHelper.PJLWrapper.RebootSetting.Auto, ContentBody = content };
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Debug, $"[SettingNativeConverter] PJLWrapper.isArchived : {wrap.IsArchived}").Wait();
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Debug, $"[SettingNativeConverter] PJLWrapper.isEncrypted : {wrap.IsEncrypted}").Wait();
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Debug, $"[SettingNativeConverter] PJLWrapper.Command : {wrap.Command}").Wait();
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Debug, $"[SettingNativeConverter] PJLWrapper.Reboot : {wrap.Reboot}").Wait();
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Debug, $"[SettingNativeConverter] PJLWrapper.ContentBody.Length : {wrap.ContentBody.Length}").Wait();
                // Blocks on the asynchronous wrapping, so the method stays synchronous. An
                // exception thrown during wrapping reaches the caller inside an
                // AggregateException.
                return wrap.WrapPackageToByteArray().Result;
            }
            else
            {
                // デバイスにパスワードが設定されている場合や安全のため、暗号化して送る
                var wrap = new SettingNativeConvertHelper.PJLWrapper { IsArchived = true, IsEncrypted = true, Command = ReadOrWrite, Reboot = SettingNativeConvertHelper.PJLWrapper.RebootSetting.Auto, ContentBody = settingData.GetPackage(ref errors) };
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Debug, $"[SettingNativeConverter] PJLWrapper.isArchived : {wrap.IsArchived}").Wait();
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Debug, $"[SettingNativeConverter] PJLWrapper.isEncrypted : {wrap.IsEncrypted}").Wait();
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Debug, $"[SettingNativeConverter] PJLWrapper.Command : {wrap.Command}").Wait();
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Debug, $"[SettingNativeConverter] PJLWrapper.Reboot : {wrap.Reboot}").Wait();
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Debug, $"[SettingNativeConverter] PJLWrapper.ContentBody.Length : {wrap.ContentBody.Length}").Wait();
                // The envelope matches the plain branch except that it is always archived and
                // encrypted and its body comes from GetPackage. Entries that GetPackage adds to
                // errors are not checked before the bytes are returned.
                return wrap.WrapPackageToByteArray().Result;
            }
        }

        /// <summary>
        /// Phoenixポートでデバイスに送信する必要があるバイトデータを生成する
        /// </summary>
        internal byte[] GetDataToSendToPhoenixPort(SettingData settingData, SettingNativeConvertHelper.PJLWrapper.PackageCommand ReadOrWrite, ref List<SettingErrorInfo> errors)
        {
            // 不要なホワイトスペースを除去してサイズ削減
            if (settingData.Type == DeployData.DataType.EDPK)
            {
                // Applies the same in-place compaction as the printer-port builder.
                settingData.SettingFileData.Contents = SettingUtils.FormatJsonInEdpk(settingData.SettingFileData.Contents, settingData.PackageDecryptPassword);
                settingData.SettingJsonData.Contents = SettingUtils.FormatJson(settingData.SettingJsonData, Formatting.None);
            }
            else if (settingData.Type == DeployData.DataType.Archive)
            {
                settingData.SettingFileData.Contents = SettingUtils.FormatJsonInDpk(settingData.SettingFileData.Contents);
                settingData.SettingJsonData.Contents = SettingUtils.FormatJson(settingData.SettingJsonData, Formatting.None);
            }
            else if (settingData.Type == DeployData.DataType.CSV)
            {
                settingData.SettingJsonData.Contents = SettingUtils.FormatJson(settingData.SettingJsonData, Formatting.None);
            }
            // There is no PJL envelope on this port, so no archive, encryption or reboot flags
            // travel with the bytes.
            if (string.IsNullOrEmpty(settingData.PackageEncryptPassword))
            {
                // デバイスにパスワードが設定されていない場合は暗号化は行わない
                // Phoenixポートはアーカイブデータの送信をサポートしている
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] Device password is not set. Send data is not encrypted.").Wait();
                byte[] content;
                if (settingData.Type == DeployData.DataType.EDPK)
                {
                    WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] Original setting data is encrypted.").Wait();
                    // Without a decrypt password the encrypted bytes are returned unchanged. With
                    // one they are decrypted, and a null result throws NotSupportedException.
                    if (string.IsNullOrEmpty(settingData.PackageDecryptPassword))
                    {
                        WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] Package password is not passed. Original setting data should be sent as is.").Wait();
                        // ファイルセクション名がdataJsonでIV情報が無いケースであればデータは既にアーカイブ化済みであり
                        // 再度アーカイブする必要はないので、暗号データをそのまま送る
                        // テスト担当などが操作するコマンドで送信するデータをあらかじめ用意するケースなどがある
                        // そのケースだけここに到達するはずなので、その時だけこのパスを利用する
                        content = settingData.SettingFileData.Contents;
                    }
                    else
                    {
                        WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] Package password is set. Original setting data must be decrypted before send.").Wait();
                        var decData = FilePackager.DecryptEdpkData(settingData.SettingFileData.Contents, new FilePackager.EncryptInfo() { Password = settingData.PackageDecryptPassword });
                        if (decData == null)
                        {
                            throw new NotSupportedException("Sorry... This case could not be resolved to predictable solution so far.");
                        }
                        content = decData;
                    }
                }
                else {
                    WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] Original setting data is not encrypted. It can be sent as package without encryption.").Wait();
                    // Archive and CSV data are packaged by GetPackage here even without an encrypt
                    // password, whereas the printer port sends their file bytes raw.
                    content = settingData.GetPackage(ref errors);
                }
                // Returned bare, where the printer port would wrap the same content in PJLWrapper.
                return content;
            }
            else
            {
                // デバイスにパスワードが設定されている場合や安全のため、暗号化して送る
                return settingData.GetPackage(ref errors);
            }
        }

        /// <summary>
        /// Printer-port replies carry archive and encryption flags, so the data type is read from
        /// the envelope. Phoenix replies have no envelope, so the caller must pass dataType.
        /// </summary>
        public override SettingData AnalyzeAcquiredData(byte[] data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors, string password = null, DeployData.DataType? dataType = null)
        {
            if (communicationPort == SettingCommunicationPort.PrintPort)
            {
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] AnalyzeAcquiredData is called").Wait();
                var sd = ConvertToSettingData(data, ref errors, password);
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Debug, $"[SettingNativeConverter] SettingData Type : {sd?.Type}").Wait();
                return sd;
            }
            else if (communicationPort == SettingCommunicationPort.PhoenixSettingPort)
            {
                // A missing dataType is recorded as InvalidParameter and gives null instead of
                // throwing.
                if (!dataType.HasValue)
                {
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter, $"[SettingNativeConverter] DeployData.DataType has not been retained correctly."));
                    return null;
                }
                var sd = new SettingData();
                sd.SetData(data, dataType.Value, ref errors, password);
                return sd;
            }
            else
            {
                throw new NotSupportedException("This data analyzation is not currently supported.");
            }
        }

        /// <summary>
        /// For the printer port, strips the envelope and returns its body, or records exactly one
        /// error and returns null. Phoenix data comes back exactly as given.
        /// </summary>
        public override byte[] GetContentDataFromRetrievedData(byte[] data, SettingCommunicationPort communicationPort, ref List<SettingErrorInfo> errors, string password = null)
        {
            if (communicationPort == SettingCommunicationPort.PrintPort)
            {
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Trace, $"[SettingNativeConverter] GetContentDataFromRetrievedData is called").Wait();
                var pjlwrap = SettingNativeConvertHelper.PJLWrapper.FromByteArray(data);
                WriteDebugLog(DeviceForDebug, SettingLogger.LogLevel.Debug, $"[SettingNativeConverter] pjlwrap.Error : {pjlwrap.Error}").Wait();
                // DoneWithSomeUnsupportedItems counts as success: the body is returned and nothing
                // is added to errors.
                if (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.ErrorNone ||
                    pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.DoneWithSomeUnsupportedItems)
                {
                    return pjlwrap.ContentBody;
                }
                else if ((pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.InvalidPassword) ||
                    (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.EncDecError))
                {
                    // Both a wrong password and an encryption or decryption failure map to
                    // AuthenticationError.
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.AuthenticationError, $"Password is incorrect or the specified .edpk file is not packaged with correct password."));
                }
                else if (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.AttributeError)
                {
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidSettingFile, $"The \"$.attributes.software_id\" field in the setting file is not compatible with the target device."));
                }
                else if ((pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.PjlUelNotFound) ||
                    (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.HeaderError) ||
                    (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.DataError) ||
                    (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.UnpackError) ||
                    (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.InvalidDataSize))
                {
                    // Framing, header, unpacking and size problems in the reply map to
                    // InvalidParameter, with the wrapper's error name as the text.
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter, pjlwrap.Error.ToString()));
                }
                else if (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.PrinterBusy)
                {
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.DeviceBusy, pjlwrap.Error.ToString()));
                }
                else if ((pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.MemoryError) ||
                    (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.FileAccessError))
                {
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.DeviceInternalError, pjlwrap.Error.ToString()));
                }
                else
                {
                    // Any error code not listed above is recorded as Other.
                    errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, pjlwrap.Error.ToString()));
                }
                // Reached only after one error has been added, so a null return means the caller
                // must read errors.
                return null;
            }
            else if (communicationPort == SettingCommunicationPort.PhoenixSettingPort)
            {
                return data;
            }
            else
            {
                throw new NotSupportedException("This data parse is not currently supported.");
            }
        }

        /// <summary>
        /// 取得したデータからSettingDataインスタンスを生成する
        /// </summary>
        internal static SettingData ConvertToSettingData(byte[] data, ref List<SettingErrorInfo> errors, string password = null)
        {
            // Unlike GetContentDataFromRetrievedData, every wrapper error other than the two
            // success codes becomes a single InvalidParameter entry.
            var pjlwrap = SettingNativeConvertHelper.PJLWrapper.FromByteArray(data);
            byte[] content;
            if (pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.ErrorNone ||
                pjlwrap.Error == SettingNativeConvertHelper.PJLWrapper.ErrorType.DoneWithSomeUnsupportedItems)
            {
                content = pjlwrap.ContentBody;
            }
            else
            {
                errors.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.InvalidParameter, pjlwrap.Error.ToString()));
                return null;
            }
            SettingData settingData = new SettingData();
            DeployData.DataType dataType;
            // The type comes from the envelope flags, with encryption checked first. Encrypted
            // gives EDPK even when also archived, archived alone gives Archive, and neither gives
            // CSV.
            if (pjlwrap.IsEncrypted)
            {
                dataType = DeployData.DataType.EDPK;
            }
            else if (pjlwrap.IsArchived)
            {
                dataType = DeployData.DataType.Archive;
            }
            else
            {
                dataType = DeployData.DataType.CSV;
            }
            // Any reboot setting other than Off, Auto included, marks the data as needing a
            // reboot.
            settingData.IsRebootRequired = pjlwrap.Reboot != SettingNativeConvertHelper.PJLWrapper.RebootSetting.Off;
            settingData.SetData(content, dataType, ref errors, password);
            return settingData;
        }

        /// <summary>
        /// The end-of-data decision rests on the received bytes alone. The read ends once
        /// PJLWrapper recognizes the end of a reply.
        /// </summary>
        public override Func<byte[], byte[], bool> ReadDataEndCheckFunc()
        {
            return (received, sent) =>
            {
                return SettingNativeConvertHelper.PJLWrapper.IsEndOfData(received);
            };
        }

        #endregion

        #region 非同期実行のためのメソッド

        /// <summary>
        /// Does nothing when the profile is null, so no log lines are written unless DeviceForDebug
        /// is set. ConfigureAwait(false) lets the callers' blocking Wait() complete without
        /// resuming on their synchronization context.
        /// </summary>
        private async Task WriteDebugLog(DeviceProfile deviceProfile, SettingLogger.LogLevel level, string log)
        {
            if (deviceProfile != null)
            {
                await SettingDebugger.Instance[deviceProfile].WriteLineAsync(level, deviceProfile.ToDeviceLabelForLog() + log).ConfigureAwait(false);
            }
        }

        #endregion

    }    // End of class SettingNativeConverter
}

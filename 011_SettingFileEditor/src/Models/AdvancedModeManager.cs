/*
 * Manages an editing session against a connected device. CheckAdvancedMode recognises the launch
 * argument. GetAdvancedModeData connects through the PlatformAccess singleton and reads the device
 * identity, its password and the gzip-compressed setting data, keeping the data decompressed.
 * ApplySettingData compresses the edited bytes again and sends them back with the same identity
 * and password. GetAdvancedModeData must have returned true before ApplySettingData or
 * GetWindowTitle is called, because only it fills _deviceData. Each exchange connects first and
 * calls Dispose on the singleton after a completed transfer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.Device;

namespace SettingFileEditor.Models
{
    /// <summary>
    /// 詳細モード用モデル
    /// </summary>
    public class AdvancedModeManager
    {
        /// <summary>
        /// Assigned only in GetAdvancedModeData, so it stays null until that call succeeds.
        /// </summary>
        private DeviceData _deviceData;
        /// <summary>
        /// Password reported by the device, sent back unchanged as DevicePassword when the edited
        /// data is applied.
        /// </summary>
        private string _password;
        /// <summary>
        /// Decompressed setting bytes as read from the device; ApplySettingData does not overwrite
        /// them.
        /// </summary>
        private byte[] _originalSettingData;

        /// <summary>
        /// 詳細モードの認証に使用したパスワードを取得する
        /// </summary>
        /// <returns>パスワード</returns>
        public string GetPassword()
        {
            return _password;
        }

        /// <summary>
        /// 設定JSONデータを取得する
        /// </summary>
        /// <returns>設定JSONデータ</returns>
        public byte[] GetSettingData()
        {
            return _originalSettingData;
        }

        #region エディタ呼出し時の引数チェック

        /// <summary>
        /// エディタ呼出し時の引数取得を「詳細モード」で呼び出されたかどうか
        /// </summary>
        /// <returns>詳細モードで呼出しされた:True</returns>
        public static bool CheckAdvancedMode(string[] arguments)
        {
            // The match is case-sensitive, and exactly one argument is required, so a matching
            // first argument followed by any other argument still gives false.
            if (arguments != null && arguments.Length == 1 && arguments[0] == "EditSettingsWithEditorMode")
            {
                return true;
            }

            return false;
        }

        #endregion 引数チェック

        #region 「デバイス検索モード」で呼出された場合

        /// <summary>
        /// デバイスから JSONファイル情報を取得する
        /// </summary>
        /// <returns>JSON情報を取得できたかどうか</returns>
        public bool GetAdvancedModeData()
        {
            try
            {
                // A failed connection is reported as false rather than as an exception.
                if (!PlatformAccess.Instance.Connect(null, null, false))
                {
                    return false;
                }

                // Blocks the calling thread until the asynchronous read completes.
                var data = PlatformAccess.Instance.GetFileDataWithEditorAsync().GetAwaiter().GetResult();
                if (data == null)
                {
                    return false;
                }

                _password = data.DevicePassword;

                _deviceData = new DeviceData() { ModelName = data.ModelName, MachineId = data.DeviceId, Serial = data.Serial };
                // FileData holds gzip bytes; they are copied into an array so a MemoryStream can
                // read them.
                using (var zipStream = new MemoryStream(data.FileData.ToArray()))
                using (var gzip = new GZipStream(zipStream, CompressionMode.Decompress))
                using (var memory = new MemoryStream())
                {
                    // The whole decompressed payload is buffered in memory before it is stored.
                    gzip.CopyTo(memory);
                    var finalData = memory.ToArray().ToList();

                    _originalSettingData = finalData.ToArray();
                }

                PlatformAccess.Instance.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                // The exception is written to the console and rethrown with its stack intact, so
                // the false results cover only a failed connection or a null reply.
                Console.WriteLine(ex);
                throw;
            }
        }

        /// <summary>
        /// デバイスにファイルを保存する
        /// </summary>
        /// <returns></returns>
        public ApplyResultState ApplySettingData(byte[] editedSettingData)
        {
            try
            {
                // A null edit or a failed connection skips to the final return, giving
                // ErrorUnexpected.
                if (editedSettingData != null && PlatformAccess.Instance.Connect(null, null, false))
                {
                    var sendData = new EditorDevInfo()
                    {
                        ModelName = _deviceData.ModelName,
                        DeviceId = _deviceData.MachineId,
                        Serial = _deviceData.Serial,
                        DevicePassword = _password,
                        FileData = new List<byte>()
                    };

                    using (var memoryStream = new MemoryStream())
                    {
                        // The GZipStream must be closed before memoryStream.ToArray so that its
                        // final block and gzip footer are written; reading earlier would send
                        // truncated data.
                        using (GZipStream zipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                        {
                            zipStream.Write(editedSettingData, 0, editedSettingData.Length);
                        }
                        sendData.FileData.AddRange(memoryStream.ToArray());

                        var result = PlatformAccess.Instance.SetFileDataWithEditorAsync(sendData).GetAwaiter().GetResult();
                        // UpdateScenario(false) runs whether or not the write succeeded, and
                        // always before Dispose.
                        PlatformAccess.Instance.UpdateScenario(false);
                        PlatformAccess.Instance.Dispose();

                        if (result)
                        {
                            return ApplyResultState.Success;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw;
            }
            return ApplyResultState.ErrorUnexpected;
        }

        /// <summary>
        /// ApplySettingData itself returns only Success or ErrorUnexpected; the other two values
        /// are still mapped to messages by GetResultMessage.
        /// </summary>
        public enum ApplyResultState
        {
            Success,
            ConnectionError,
            Timeout,
            ErrorUnexpected
        }

        /// <summary>
        /// Any value without its own case, including ErrorUnexpected, falls to the generic error
        /// text.
        /// </summary>
        public static string GetResultMessage(ApplyResultState state)
        {
            switch (state)
            {
                case ApplyResultState.Success:
                    return Properties.Resources.MAIN_PROFILE_LIST_COMPLETED;
                case ApplyResultState.ConnectionError:
                    return Properties.Resources.Common_DeviceResult_Error_Connection;
                case ApplyResultState.Timeout:
                    return Properties.Resources.Common_DeviceResult_Error_Timeout;
                default:
                    return Properties.Resources.ERROR_UNEXPECTED;
            }
        }

        public string GetWindowTitle()
        {
            // Produces "<title> - <model> | <serial>"; throws if GetAdvancedModeData has not
            // filled _deviceData.
            return $"{Properties.Resources.EDITOR_EDIT_MODE_TITLE} - {_deviceData.ModelName} | {_deviceData.Serial}";
        }

        #endregion 「デバイス検索モード」で呼出された場合
    }
}

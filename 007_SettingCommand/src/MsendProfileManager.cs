/*
 * Builds send-command profiles from a parsed deploy-profile CSV whose first row is the header.
 * Column positions found in that header decide which cell of each later row fills IP address, node
 * name, serial number, file path and password. Missing columns yield empty strings. Every data row
 * gets its own MsendResultObject. A device password from a deploy key opened with the same options
 * overrides the password column for all rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Umbrella.Common.Deployment;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;

namespace SettingCommand {
    internal class MsendProfileManager : McommonProfileManager {
        /// <summary>引数で指定されたオプション</summary>
        SendCommandOptions _option;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="option">引数で指定されたオプション</param>
        /// <param name="delim">デリミタ</param>
        internal MsendProfileManager(SendCommandOptions option, string delim) : base((option as DeviceIdentificationAndMultiExceptResultOptions)?.ProfileFilePath, (option as DeviceIdentificationAndMultiExceptResultOptions)?.ProfilePassword, delim) {
            // Stored for CreateProfiles, which opens the deploy key from these options.
            _option = option;
        }

        /// <summary>字張りに必須なヘッダーのリスト</summary>
        protected override List<DeployProfileHeader> RequiredHeaders {
            get {
                // A fresh list is returned on each read, so callers cannot alter what later reads
                // return.
                return new List<DeployProfileHeader> {
                    // CertPassword
                    DeployProfileHeader.DevicePassword,
                    // FilePath
                    DeployProfileHeader.SettingFilePath,
                };
            }
        }

        /// <summary>
        /// 設定ファイルを作成する
        /// </summary>
        /// <param name="csvs">文字列配列のリスト</param>
        /// <param name="profilePath">プロファイル ファイルのパス</param>
        /// <returns>設定ファイルのリスト</returns>
        protected override List<McommonProfile> CreateProfiles(List<string[]> csvs, string profilePath) {
            // ヘッダー行
            string[] headers = csvs.First();
            // ヘッダー配列から目的のヘッダー文字列のインデックスを取得する。
            int ipAddressIdx = Array.IndexOf(headers, DeployProfileHeader.IPAddress.GetString());
            // The "Node Name" column wins; "Node Name/Product ID" is used only when no "Node Name"
            // header exists.
            int nodeNameIdx = Array.IndexOf(headers, DeployProfileHeader.NodeName.GetString());
            // Only when no exact Node Name header exists is the combined Node Name/Product ID
            // header searched. A file with both uses Node Name.
            if(nodeNameIdx == -1) {
                nodeNameIdx = Array.IndexOf(headers, DeployProfileHeader.NodeNameOrProductID.GetString());
            }
            // Array.IndexOf returns -1 for a name not in the header, which triggers the
            // empty-string branch below for every row.
            int serialNumberIdx = Array.IndexOf(headers, DeployProfileHeader.SerialNumber.GetString());
            int filePathIdx = Array.IndexOf(headers, DeployProfileHeader.SettingFilePath.GetString());
            // If the deploy key supplies a password, this index is only used when that key's
            // DevicePassword is null.
            int passwordIdx = Array.IndexOf(headers, DeployProfileHeader.DevicePassword.GetString());
            // 配置プロファイルに記載されているパスワード列の値を使用がデフォルト
            // ディプロイキーに記載されているパスワード列の値が指定されている場合はこちらにする
            DeployKey deployKey = DeployKey.Open(_option);

            // 列情報を用いてプロファイル情報を作成する
            // Skip(1) でヘッダーをスキップ
            return csvs.Skip(1).Select(values => {
                // Cells are read by header index with no bounds check, so a row shorter than the
                // header can throw here.
                return new MsendProfile(values) {
                    IpAddress = ipAddressIdx == -1 ? "" : values[ipAddressIdx],
                    NodeName = nodeNameIdx == -1 ? "" : values[nodeNameIdx],
                    SerialNumber = serialNumberIdx == -1 ? "" : values[serialNumberIdx],
                    FilePath = filePathIdx == -1 ? "" : values[filePathIdx],
                    Password = deployKey?.DevicePassword ?? (passwordIdx == -1 ? "" : values[passwordIdx]),
                    ResultObject = new MsendResultObject()
                };
            }).Select(p => p as McommonProfile).ToList();
        }
    }
}

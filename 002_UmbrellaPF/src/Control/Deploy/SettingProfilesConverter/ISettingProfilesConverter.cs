using System.Collections.Generic;

namespace Umbrella.PF.Control.Deploy.SettingProfilesConverter
{
    /// <summary>
    /// 設定ファイルを読み込み、設定リストへの変換を行うインターフェース
    /// </summary>
    internal interface ISettingProfilesConverter
    {
        /// <summary>
        /// ファイルから設定リストへ変換可能かを判定したい場合に使用する
        /// </summary>
        /// <param name="settingFileText">設定ファイルの生データ(文字列)</param>
        /// <returns>変換可能かどうか</returns>
        bool IsAbleToConvert(string settingFileText);

        /// <summary>
        /// ファイルから設定リストへ変換する
        /// </summary>
        /// <param name="settingFileText">設定ファイルの生データ(文字列)</param>
        /// <param name="settingFilePath">設定ファイルからパスの取得・比較等を行うときに使用する</param>
        /// <returns>設定リスト</returns>
        IEnumerable<SettingProfile> ConvertToObject(string settingFileText, string settingFilePath);

        /// <summary>
        /// 設定リストからファイルへ変換を行う
        /// </summary>
        /// <param name="settingProfiles">設定リスト</param>
        /// <param name="settingFilePath">設定ファイルからパスの取得・比較等を行うときに使用する</param>
        /// <returns>生データ(文字列)</returns>
        string ConvertToText(IEnumerable<SettingProfile> settingProfiles, string settingFilePath);
    }
}

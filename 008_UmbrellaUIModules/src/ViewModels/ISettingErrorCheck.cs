using System.Collections.Generic;

namespace UmbrellaUIModules.ViewModels
{
    /// <summary>
    /// 設定時のエラーチェック
    /// </summary>
    public interface ISettingErrorCheck
    {
        /// <summary>
        /// チェック実行
        /// </summary>
        /// <returns>エラー情報列挙</returns>
        IEnumerable<(SettingErrorErrorType errorType, string message)> CheckSettins();

        /// <summary>
        /// エラーの表示用
        /// </summary>
        /// <returns>エラー構成情報</returns>
        IEnumerable<(SettingErrorErrorType errorType, string settingCategory, string tabName, string message)> GetErrors();
    }
}

using System.Collections.Generic;
using UmbrellaUIModules.Models;
using UmbrellaUIModules.ViewModels;

namespace UmbrellaUIModules.Services
{
    /// <summary>
    /// コレクション操作画面の共通サービスインターフェイス
    /// </summary>
    public interface ICollectionControllerService
    {
        /// <summary>
        /// ダイアログ表示
        /// </summary>
        /// <param name = "settingInformation" > 編集対象データ </ param >
        /// <returns> 実行結果 </returns>
        Result<IEnumerable<ISettingInformation>> ShowDialog(ISettingInformation settingInformation = null);
    }
}

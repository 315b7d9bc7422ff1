/*
 * Part of the main window view model that pushes Azure table settings and templates and reports a
 * failed upload. A private enum names the kinds of client-setting table change.
 * UpdateAzureSettingAndTemplateAsync starts the update through the platform access layer and then
 * waits for the first result on the database module's subject.
 */
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Properties;
using Bralenix.Services;
using Livet;
using LiveCharts.Wpf;
using Microsoft.WindowsAPICodePack.Dialogs;
using Reactive.Bindings;
using System;
using System.Drawing;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Umbrella.Common;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Util;
using Point = System.Drawing.Point;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// メインウィンドウの ViewModel
    /// </summary>
    public partial class MainWindowViewModel : ViewModel
    {
        #region プロパティ

        /// <summary>
        /// クライアント設定 変更操作 種別
        /// </summary>
        private enum ClientSettingChangeOpe
        {
            /// <summary>
            /// なし
            /// </summary>
            None = 0,
            /// <summary>
            /// テーブル変更(削除)
            /// </summary>
            TableDeleteOld = 1,
            /// <summary>
            /// テーブル変更(削除＆追加)
            /// </summary>
            TableDeleteOldAndAddNew = 2,
            /// <summary>
            /// テーブル変更(追加)
            /// </summary>
            TableAddNew = 3,
            /// <summary>
            /// テーブル変更(更新)
            /// </summary>
            TableUpdate = 4
        }
        #endregion

        private async Task UpdateAzureSettingAndTemplateAsync(
            ConfigurationSectionAzureProfile profile,
            ConfigurationSectionProxy proxy,
            Subject<bool> closeSubject)
        {
            PlatformAccess.Instance.UpdateTableSettingsAndTemplate(profile, proxy);
            // Only the first value from the subject counts; true ends the method quietly and sends
            // nothing to closeSubject.
            if (!await DbModule.Current.UpdateAzureSettingAndTemplateSubject.FirstAsync())
            {
                // The close signal goes out before the error dialog, which is shown over the
                // service's target window with the upload-failure message.
                closeSubject.OnNext(true);
                this._mainWindowService.ShowErrorDialog(Resources.Message_Error_UploadAzureTableFailed,
                    this._mainWindowService.TargetWindow);
            }
        }
    }
}

/*
 * Shows the application's message dialog and holds the fixed mapping from Azure access-check
 * results to a message text and message type. ShowMessage creates the view, a service that wraps
 * it, and a view model that takes the service, title, message and button texts. It then makes the
 * view model the view's data context and shows the dialog through the service.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Bralenix.Services;
using Bralenix.ViewModels;
using Bralenix.Views;
using Umbrella.Common.Log;
using Umbrella.Common.Util.Azure;
using static Bralenix.ViewModels.MessageDialogViewModel;

namespace Bralenix.Models
{
    /// <summary>
    ///  MessageUtil 表示関連のユーティリティクラス
    /// </summary>
    public static class MessageUtil
    {
        /// <summary>
        /// Defaults to an error message; null button texts are passed on to the view model as they
        /// are. The result is whatever the dialog service's ShowDialog returns.
        /// </summary>
        public static bool? ShowMessage(Window ownerWindow, string title, string message, MessageType messageType = MessageType.Error, string okButtonText = null, string closeButtonText = null)
        {
            var dlg = new MessageDialog();
            var dlgSrv = new MessageDialogService(dlg);
            var viewModel = new MessageDialogViewModel(dlgSrv, title, message, messageType, okButtonText, closeButtonText);
            dlg.DataContext = viewModel;
            return dlgSrv.ShowDialog(dlg);
        }

        /// <summary>
        /// The dictionary is built once when the class is initialized, and the resource texts are
        /// read at that time. OK is the only entry of type Info. Every failure text except the one
        /// for NG_DownloadPathDoesNotExist ends with a newline, and that entry's text is empty.
        /// NG_Directory and NG_Read share the read-failure text.
        /// </summary>
        public static Dictionary<AzureCommon.AccessCheckResult, (string, MessageType)> AccessCheckResultMessageDict { get; } = new  Dictionary<AzureCommon.AccessCheckResult, (string, MessageType)>()
        {
            { AzureCommon.AccessCheckResult.OK, ( Properties.Resources.Message_Info_CheckAccessToAzureSucceed, MessageType.Info)},
            { AzureCommon.AccessCheckResult.NG_Directory, (Properties.Resources.Message_Error_CheckAccessToAzureFailed_Mess_Read + Environment.NewLine, MessageType.Error)},
            { AzureCommon.AccessCheckResult.NG_Read, (Properties.Resources.Message_Error_CheckAccessToAzureFailed_Mess_Read + Environment.NewLine, MessageType.Error)},
            { AzureCommon.AccessCheckResult.NG_Download, ( Properties.Resources.Message_Error_CheckAccessToAzureFailed_Mess_Download + Environment.NewLine, MessageType.Error)},
            { AzureCommon.AccessCheckResult.NG_Add, ( Properties.Resources.Message_Error_CheckAccessToAzureFailed_Mess_Add +Environment.NewLine, MessageType.Error)},
            { AzureCommon.AccessCheckResult.NG_Upload, ( Properties.Resources.Message_Error_CheckAccessToAzureFailed_Mess_Upload +Environment.NewLine, MessageType.Error)},
            { AzureCommon.AccessCheckResult.NG_Overwrite, ( Properties.Resources.Message_Error_CheckAccessToAzureFailed_Mess_Overwrite + Environment.NewLine, MessageType.Error)},
            { AzureCommon.AccessCheckResult.NG_Update, ( Properties.Resources.Message_Error_CheckAccessToAzureFailed_Mess_Update + Environment.NewLine, MessageType.Error)},
            { AzureCommon.AccessCheckResult.NG_Delete, ( Properties.Resources.Message_Error_CheckAccessToAzureFailed_Mess_Delete + Environment.NewLine, MessageType.Error)},
            { AzureCommon.AccessCheckResult.NG_DownloadPathDoesNotExist, ( string.Empty, MessageType.Error)},
            { AzureCommon.AccessCheckResult.Exception,  (Properties.Resources.Message_Error_Internal + Environment.NewLine, MessageType.Error) }
        };
    }
}

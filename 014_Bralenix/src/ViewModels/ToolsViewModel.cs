/*
 * Exposes a command that starts the setting file editor tool, but only after its file signature
 * verifies. If verification fails or throws, this is logged and the tool is not started. A failure
 * to start the process is logged separately.
 */
using Bralenix.Models;
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using System;
using System.Diagnostics;
using System.Windows;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels
{
    public class ToolsViewModel : ViewModel
    {
        public ReactiveProperty<System.Windows.Visibility> IsVisible { get; } = new ReactiveProperty<System.Windows.Visibility>(System.Windows.Visibility.Visible);
        public ReactiveCommand OpenSettingFileEditorCommand { get; } = new ReactiveCommand();

        public ToolsViewModel()
        {
            OpenSettingFileEditorCommand.Subscribe(() =>
            {
                // 設定値ファイル編集ツール
                string path = AppInfo.GetSettingFileEditorPath();

                try
                {
                    var (valid, _) = WinVerifyTrustClass.VerifySignature(path);
                    if (!valid)
                    {
                        // Throwing sends an invalid signature down the same log-and-return path as
                        // a verification error.
                        throw new Exception("-1");
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(LogCategory.Application, "Internal error. " + ex.Message);

                    return;
                 }

                try
                {
                    // Reached only when the signature check passed.
                    Process.Start(path);
                }
                catch (Exception ex)
                {
                    Logger.Error(LogCategory.Exception, "Open SettingFileEditor.exe failed. " + ex.Message);
                }
            });
        }
    }
}

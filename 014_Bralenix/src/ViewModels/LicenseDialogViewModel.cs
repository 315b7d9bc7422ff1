/*
 * Supplies a fixed hint text from the resources and runs the caller's close action when the close
 * command executes.
 */
using Reactive.Bindings;
using System;

namespace Bralenix.ViewModels
{
    public class LicenseDialogViewModel : Livet.ViewModel
    {
        public ReactiveProperty<string> DescriptionText { get; } = new ReactiveProperty<string>(Bralenix.Properties.Resources.LincenseDlg_TextBlock_Hint);

        public LicenseDialogViewModel(Action closeAction)
        {
            // Every execution of CloseCommand calls closeAction.
            CloseCommand.Subscribe(closeAction);
        }

        /// <summary>
        /// 閉じるコマンド
        /// </summary>
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();
    }
}

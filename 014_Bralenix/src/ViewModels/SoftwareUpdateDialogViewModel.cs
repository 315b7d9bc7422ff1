/*
 * Backs a software update dialog whose Update and Cancel commands both just invoke the supplied
 * close callback.
 */
using Reactive.Bindings;
using Bralenix.Services;
using System;

namespace Bralenix.ViewModels
{
    class SoftwareUpdateDialogViewModel : Livet.ViewModel
    {
        /// <summary>
        /// Cancelボタン
        /// </summary>
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// Updateボタン
        /// </summary>
        public ReactiveCommand UpdateCommand { get; } = new ReactiveCommand();

        public SoftwareUpdateDialogViewModel(IApplicationSettingWindowService service, Action closeAction)
        {
            //指定されたボタン押下によりダイアログを閉じる
            UpdateCommand.Subscribe(closeAction);
            // Cancel runs the same callback as Update, so this view model records nothing about
            // which button was pressed.
            CancelCommand.Subscribe(closeAction);
        }

    }
}

using System;
using System.Windows;
using Bralenix.Models.Settings;
using Bralenix.Services;
using Bralenix.Views.Pages;
using Livet;
using Reactive.Bindings;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// The caller reads IsSave after the dialog closes to tell OK from Cancel.
    /// </summary>
    public class EditSendApplicationLogDialogViewModel : ViewModel
    {
        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        public ReactiveProperty<bool> OnSettingsWindow { get; }

        public bool IsSave { get; private set; }
        public ReactiveProperty<SendApplicationLogViewModel> AppLogVm { get; }

        public EditSendApplicationLogDialogViewModel(Action closeAction, SendApplicationLogDialogService service, bool onSettingsWindow)
        {
            AppLogVm = new ReactiveProperty<SendApplicationLogViewModel>(new SendApplicationLogViewModel(service.ShowEulaPpDialog, true));
            OnSettingsWindow = new ReactiveProperty<bool>(onSettingsWindow);
            // IsSave is set before closeAction so its value is final once the dialog closes.
            // Closing without either command leaves its earlier value, which is false by default.
            OkCommand.Subscribe(() =>
            {
                IsSave = true;
                closeAction();
            });

            CancelCommand.Subscribe(() =>
            {
                IsSave = false;
                closeAction();
            });
        }
    }
}

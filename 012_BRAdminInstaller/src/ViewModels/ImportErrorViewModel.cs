using System;
using Reactive.Bindings;

namespace BRAdmin.Installer.ViewModels
{
    /// <summary>
    /// Shows why an import failed; Close hands back to the App, which exits with failure.
    /// </summary>
    public class ImportErrorViewModel
    {
        public string Message { get; }

        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public ImportErrorViewModel(Action closeAction, string message)
        {
            Message = message;
            CloseCommand.Subscribe(_ => closeAction());
        }
    }
}

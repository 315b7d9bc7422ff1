/*
 * Backs the page shown when an update check or download fails: it exposes the message to display,
 * and its close command runs the supplied close action.
 */
using System;
using Livet;
using Reactive.Bindings;

namespace MassDeploymentTool.ViewModels.Update
{
    internal class CheckingUpdateErrorPageViewModel : ViewModel
    {
        public String Message { get; }

        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public CheckingUpdateErrorPageViewModel(Action closeAction, String message)
        {
            this.Message = message;

            this.CloseCommand.Subscribe(_ =>
            {
                closeAction.Invoke();
            });
        }
    }
}

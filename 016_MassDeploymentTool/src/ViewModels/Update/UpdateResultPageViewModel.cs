/*
 * Backs the page that reports an update outcome: it exposes the message and runs the supplied
 * close action when its close command fires. After a download, that action also opens the folder.
 */
using System;
using Livet;
using MassDeploymentTool.Models.Update;
using Reactive.Bindings;

namespace MassDeploymentTool.ViewModels.Update
{
    internal class UpdateResultPageViewModel : ViewModel
    {
        public string Message { get; }

        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();

        public UpdateResultPageViewModel(Action closeAction, String message)
        {
            this.Message = message;

            this.CloseCommand.Subscribe(_ =>
            {
                closeAction.Invoke();
            });
        }
    }
}

/*
 * Page model for a finished step: it shows the given message, and its close command runs the
 * supplied close action.
 */
using System;
using Livet;
using Reactive.Bindings;

namespace Bralenix.ViewModels.Update
{
    internal class UpdateResultPageViewModel : ViewModel
    {
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();
        public string Message { get; }

        public UpdateResultPageViewModel(Action closeAction, string message)
        {
            Message = message;
            CloseCommand.Subscribe(_ =>
            {
                closeAction();
            });
        }
    }
}

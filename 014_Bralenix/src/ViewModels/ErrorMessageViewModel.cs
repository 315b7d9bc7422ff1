/*
 * Holds an error text for a view to bind to and calls the caller's close action whenever the close
 * command executes.
 */
using Reactive.Bindings;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Bralenix.ViewModels
{
    public class ErrorMessageViewModel : Livet.ViewModel
    {
        public ReactiveProperty<string> ErrorMessage { get; }

        public ErrorMessageViewModel(string message, Action closeAction)
        {
            ErrorMessage = new ReactiveProperty<string>(message);

            // Each execution invokes closeAction; the view model closes nothing itself, so the
            // caller decides what closing means.
            CloseCommand.Subscribe(closeAction);
        }

        /// <summary>
        /// 閉じるコマンド
        /// </summary>
        [SuppressMessage("Style", "dsypk003:クラス名はBindable、ViewModel、Modelで終わる必要があります。")]
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();
    }
}

/*
 * Shows a status message for a running process that can be interrupted, and navigates when the
 * process reports an outcome. Each (bool, string) value from the given observable uses the string
 * as the page message. True goes to the result page, or just closes when noSuccessPage is set.
 * False goes to the error page.
 */
using Bralenix.Services;
using Livet;
using Reactive.Bindings;
using System;

namespace Bralenix.ViewModels.Update
{
    internal class InterruptibleProcessPageVm : ViewModel
    {
        public ReactiveProperty<string> ProcessStatusString { get; } = new ReactiveProperty<string>();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();
        public IObservable<(bool, string)> NavigateObservable { get; set; }
        private IDisposable NavigateSubscribe { get; }

        public InterruptibleProcessPageVm(string body, Action cancelAction, Action closeAction, IObservable<(bool, string)> navigateSubject, IProcessingWindowNavigationService navigationService, bool noSuccessPage = false)
        {
            ProcessStatusString.Value = body;

            // Cancel closes the window first and then runs the cancel action.
            CancelCommand.Subscribe(_ =>
            {
                closeAction();
                cancelAction();
            });
            NavigateObservable = navigateSubject;
            // A null observable leaves NavigateSubscribe null, so the page reacts only to cancel;
            // every emitted value navigates, not only the first.
            NavigateSubscribe = NavigateObservable?.Subscribe((na) =>
           {
               if (na.Item1)
               {
                   if (noSuccessPage)
                   {
                       closeAction();
                   }
                   else
                   {
                       NavigateToResultPage(na.Item2, closeAction, navigationService);
                   }
               }
               else
               {
                   NavigateToErrorPage(na.Item2, closeAction, navigationService);
               }
           });
        }

        public void DisposeIObservable()
        {
            // Ending the subscription stops later outcomes from navigating; the observable
            // reference is then dropped and the page disposed.
            NavigateSubscribe?.Dispose();
            NavigateObservable = null;
            this.Dispose();
        }

        private static void NavigateToErrorPage(string message, Action closeAction, IProcessingWindowNavigationService navigationService)
        {
            var errorVm = new CheckingUpdateErrorPageViewModel(closeAction, message);
            navigationService.NavigateToErrorPage(errorVm);
        }

        private static void NavigateToResultPage(string message, Action closeAction, IProcessingWindowNavigationService navigationService)
        {
            var resultVm = new UpdateResultPageViewModel(closeAction, message);
            navigationService.NavigateToUpdateResultPage(resultVm);
        }
    }
}

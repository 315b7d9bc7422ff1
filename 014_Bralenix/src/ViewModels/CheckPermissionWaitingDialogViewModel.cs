/*
 * Holds a waiting dialog open until the supplied subject emits; then it marks the dialog closable
 * and runs the close action.
 */
using Livet;
using System;
using System.Reactive.Disposables;

namespace Bralenix.ViewModels
{
    public class CheckPermissionWaitingDialogViewModel : ViewModel
    {
        public IObservable<bool> CloseObservable { get; }
        public IDisposable CloseSubject { get; set; }
        public bool CanClose { get; set; }

        public CheckPermissionWaitingDialogViewModel(
            Action closeAction,
            System.Reactive.Subjects.Subject<bool> closeSubject,
            bool canClose = true)
        {
            this.CanClose = canClose;

            this.CloseObservable = closeSubject;
            this.CloseSubject = this.CloseObservable?.Subscribe(x =>
            {
                // CanClose is set before closeAction runs, so it is already true while the close
                // is happening.
                this.CanClose = true;
                closeAction.Invoke();
            });  
        }

        /// <summary>
        /// Ends the subject subscription first and then disposes the view model itself.
        /// </summary>
        public void DisposeIObservable()
        {
            this.CloseSubject?.Dispose();
            this.Dispose();
        }
    }
}

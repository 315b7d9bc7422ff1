/*
 * Holds the start and end dates of a custom period dialog and keeps an error flag set whenever the
 * start is later than the end. The flag also disables Save. Save and Close set the owner window's
 * DialogResult, close it and record whether the dates were accepted, which the caller then reads
 * through GetResult.
 */
using System;
using System.Windows;
using Livet;
using Reactive.Bindings;
using System.Reactive.Linq;

namespace Bralenix.ViewModels.Dashboard
{
    public class CustomPeriodDialogViewModel : ViewModel
    {
        private readonly Window _ownerWindow;
        public ReactiveCommand SaveCommand { get; }
        public ReactiveCommand CloseCommand { get; }
        
        public ReactiveProperty<DateTime> StartSelectDate { get; set;}
        private IDisposable StartSelectDateSubscribe { get; }
        public ReactiveProperty<DateTime> EndSelectDate { get; }
        public ReactiveProperty<bool> IsError { get; }
        
        private bool IsAccept { get; set; }

        /// <summary>
        /// Opens on the saved custom dates; a date that does not parse starts as the last 30 days.
        /// </summary>
        public CustomPeriodDialogViewModel(Window ownerWindow, string startDateString, string endDateString)
        {
            _ownerWindow = ownerWindow;
            var end = DateTime.TryParse(endDateString, out var endDate) ? endDate.Date : DateTime.Today;
            // If neither string parses, the end is today and the start is today minus 29, which
            // gives a 30-day span that includes both ends.
            var start = DateTime.TryParse(startDateString, out var startDate) ? startDate.Date : end.AddDays(-29);
            StartSelectDate = new ReactiveProperty<DateTime>(start);
            EndSelectDate = new ReactiveProperty<DateTime>(end);
            IsError = new ReactiveProperty<bool>();
            // Both properties raise their current value on subscribe, so IsError is already
            // correct when the dialog opens and is recomputed on every later change of either
            // date.
            StartSelectDateSubscribe = StartSelectDate.CombineLatest(EndSelectDate, (s, e) => s > e)
                .Subscribe(x => IsError.Value = x);
            // The command's CanExecute follows the inverted flag, so Save is unavailable while the
            // start is after the end.
            SaveCommand = IsError.Select(x => !x).ToReactiveCommand();
            SaveCommand.Subscribe(Save);
            CloseCommand = new ReactiveCommand();
            CloseCommand.Subscribe(Cancel);
        }

        public void DisposeIObservable()
        {
            StartSelectDateSubscribe?.Dispose();
            Dispose();
        }

        private void Save()
        {
            IsAccept = true;
            _ownerWindow.DialogResult = true;
            _ownerWindow.Close();
        }
        
        private void Cancel()
        {
            IsAccept = false;
            _ownerWindow.DialogResult = false;
            _ownerWindow.Close();
        }

        public (bool isAccept, DateTimeOffset endDate, DateTimeOffset startDate) GetResult()
        {
            // The tuple lists the end before the start, and the DateTime values are converted
            // implicitly to DateTimeOffset; without Save both dates are just the current time.
            return IsAccept ? (true,EndSelectDate.Value,StartSelectDate.Value) : (false, DateTimeOffset.Now, DateTimeOffset.Now);
        }
    }
}

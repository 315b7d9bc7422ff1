/*
 * Holds the state of one snack-bar notification: its kind, title, text, busy indicator, visibility
 * and two buttons. Visibility, indicator, title and text can be driven by observables passed to
 * the constructor, or they stay as plain properties when none is given. The center button opens
 * task details through NavigateToTaskDetail with the stored tab and log data. The right button
 * either runs CancelDiscover or hides the bar, and CloseAfterDuration hides the bar after a delay.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using LiveCharts;
using Livet;
using Microsoft.WindowsAPICodePack.Dialogs;
using Reactive.Bindings;
using UmbrellaUIModules.Common.UserControls;
using Umbrella.Common.Data.TaskLog;
using Bralenix.Services;

namespace Bralenix.ViewModels.SnackBars
{
    public class SnackBarViewModel : ViewModel
    {
        #region Props

        public CreateTaskType PreviousTaskType { get; set; } = CreateTaskType.Unknow;
        public ReactiveProperty<NotificationType> NotificationType { get; set; } = new ReactiveProperty<NotificationType>(UmbrellaUIModules.Common.UserControls.NotificationType.info);
        public ReactiveProperty<int> ZIdex { get; } = new ReactiveProperty<int>();
        public ReactiveProperty<string> RightButtonText { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<bool> RightButtonEnable { get; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<bool> ShowCenterButton { get; } = new ReactiveProperty<bool>(false);
        /// <summary>
        /// Timer and TimerSub hold the pending auto-close countdown set by CloseAfterDuration.
        /// </summary>
        public IObservable<long> Timer;
        public IDisposable TimerSub;

        public ReactiveCommand CenterButtonCommand { get; } = new ReactiveCommand();
        public ReactiveCommand RightButtonCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Must be set before the center button runs, because the subscription calls it without a
        /// null check.
        /// </summary>
        public Action<TasksTabViewModel, TaskLogData> NavigateToTaskDetail { get; set; } = null;
        public Action CancelDiscover { get; set; } = null;
        public TaskLogData TaskLogData;
        public TasksTabViewModel TasksTabViewModel;
        #endregion

        #region Public Methods
        public void CloseAfterDuration(TimeSpan duration)
        {
            // The previous countdown is dropped first, so only the latest call hides the bar;
            // calling with 5 s and then with 2 s hides the bar 2 s after the second call.
            TimerSub?.Dispose();
            Timer = Observable.Timer(duration);
            TimerSub = Timer.Subscribe(_ => this.IsActive.Value = false);
        }
        #endregion
        public ReactiveProperty<bool> IsActive { get; }
        public ReactiveProperty<bool> ShowIndicator { get; }
        public ReactiveProperty<string> Title { get; }
        public ReactiveProperty<string> Text { get; }
        public SnackBarViewModel(
            IObservable<bool> isActiveObservable = null,
            IObservable<bool> showIndicatorObservable = null,
            IObservable<string> titleObservable = null,
            IObservable<string> textObservable = null)
        {
            // A property built from an observable holds the default value until the source first
            // emits.
            this.IsActive = isActiveObservable?.ToReactiveProperty() ?? new ReactiveProperty<bool>();
            this.ShowIndicator = showIndicatorObservable?.ToReactiveProperty() ?? new ReactiveProperty<bool>();
            this.Title = titleObservable?.ToReactiveProperty() ?? new ReactiveProperty<string>();
            this.Text = textObservable?.ToReactiveProperty() ?? new ReactiveProperty<string>();
            this.CenterButtonCommand.Subscribe(_ => this.NavigateToTaskDetail(this.TasksTabViewModel, this.TaskLogData));
            this.RightButtonCommand.Subscribe(_ => {
                // When a cancel action is supplied it takes the place of hiding, so this handler
                // does not hide the bar itself.
                if(this.CancelDiscover is not null)
                {
                    this.CancelDiscover();
                }
                else
                {
                    this.IsActive.Value = false;
                }
            }
            );
        }
    }
}

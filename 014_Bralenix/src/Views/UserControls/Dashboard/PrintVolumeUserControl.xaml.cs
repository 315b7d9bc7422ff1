using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels.Dashboard;

namespace Bralenix.Views.UserControls.Dashboard
{
    /// <summary>
    /// PrintVolumeUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class PrintVolumeUserControl : UserControl
    {
        #region コンストラクタ
        public PrintVolumeUserControl()
        {
            // ProgressImage and LoadingArc stay null until InitializeComponent runs, so any code
            // using them must come after it.
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// A choice of the user (not the first selection the binding makes) goes to the time range's
        /// selection command, which saves the range or opens the custom period dialog.
        /// </summary>
        private void TimeRange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = (ComboBox)sender;
            var command = (comboBox.DataContext as TimeRangeUserControlViewModel)?.SelectionChangedCommand;
            if (e.RemovedItems.Count > 0 && command != null && command.CanExecute())
            {
                command.Execute(comboBox.SelectedItem as PeriodItemViewModel);
            }
        }

        private void UserControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
            => (DataContext as PrintVolumeViewModel)?.MouseMoveCommand.Execute();

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
            => (DataContext as PrintVolumeViewModel)?.MouseLeaveCommand.Execute();
    }
}

using System.Windows.Controls;
using Bralenix.ViewModels.Dashboard;

namespace Bralenix.Views.UserControls.Dashboard
{
    /// <summary>
    /// Device detection status panel of the dashboard (bound to DeviceDetectionStatusViewModel).
    /// </summary>
    public partial class DeviceDetectionStatusUserControl : UserControl
    {
        public DeviceDetectionStatusUserControl()
        {
            InitializeComponent();
        }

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
    }
}

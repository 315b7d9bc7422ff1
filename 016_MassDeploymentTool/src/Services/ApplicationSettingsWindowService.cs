/*
 * Opens the application settings dialog and acts as the callback target its view model uses for
 * closing, showing messages and opening the SNMPv3 sub-dialog. One settings window is created per
 * service instance. ShowDialog sets that window up and blocks until OKExecute or CancelExecute
 * closes it. Message boxes and the SNMPv3 service are parented to that same window.
 */
using MassDeploymentTool.Properties;
using MassDeploymentTool.ViewModels;
using MassDeploymentTool.Views;
using System.Windows;
using UmbrellaUIModules.ApplicationSettings.SettingDialogs.Services;
using UmbrellaUIModules.Common.Services;

namespace MassDeploymentTool.Services
{
    public class ApplicationSettingsWindowService
    {
        protected System.Windows.Window TargetWindow { get; } = new ApplicationSettingsWindow();

        public ApplicationSettingsWindowService(System.Windows.Window owner = null)
        {
            // Without an explicit owner the dialog is parented to the application's main window.
            this.OwnerWindow = owner ?? System.Windows.Application.Current.MainWindow;
        }

        public bool? ShowDialog(bool isFocusSolutionProviderIdSetting = false)
        {
            this.TargetWindow.Owner = this.OwnerWindow;
            this.TargetWindow.ShowInTaskbar = false;
            this.TargetWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The flag is passed to the view model, which can use it to put focus on the solution
            // provider ID setting.
            this.TargetWindow.DataContext = new ApplicationSettingsWindowViewModel(this, isFocusSolutionProviderIdSetting);

            return this.TargetWindow.ShowDialog();
        }

        public void ShowMessageBox(string message)
        {
            new MessageBoxService(this.TargetWindow)
                .ShowMessage(Resources.APP_WINDOW_TITLE, message, MessageType.Information, ButtonType.None);
        }

        public void ShowMessageBox(string message, MessageType messageType)
        {
            new MessageBoxService(this.TargetWindow)
                .ShowMessage(Resources.APP_WINDOW_TITLE, message, messageType, ButtonType.None);
        }

        private void Dismiss()
        {
            this.TargetWindow?.Close();
        }

        /// <summary>
        /// OK and Cancel both only close the window here.
        /// </summary>
        public void OKExecute()
        {
            this.Dismiss();
        }

        public void CancelExecute()
        {
            this.Dismiss();
        }

        public ISnmpV3SettingsWindowService CreateSnmpV3SettingsWindowService()
        {
            return new SnmpV3SettingsWindowService(this.TargetWindow);
        }

        protected Window OwnerWindow { get; }
    }
}

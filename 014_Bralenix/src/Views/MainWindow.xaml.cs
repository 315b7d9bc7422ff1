/*
 * Code-behind of the main window. InitMainWindow builds the view model from the window,
 * frame-based navigation, the splash-closing subject and the configuration, binds it as
 * DataContext, and shows MainTabPage in MainFrame. Closing is vetoed unless the view model agrees
 * to cancel its running tasks, and Loaded runs platform checks before the view model's load
 * command.
 */
using System.Reactive.Subjects;
using System.Windows;
using Bralenix.Services;
using Bralenix.ViewModels;
using Bralenix.Views.Pages;
using Bralenix.Views.Pages.PageNavigations;
using Umbrella.Common.ApplicationCommunication.PlatformAccess;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Log;

namespace Bralenix.Views
{
    /// <summary>
    ///     MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null until InitMainWindow assigns DataContext, so the event handlers below depend on
        /// that call having run.
        /// </summary>
        private MainWindowViewModel Vm
        {
            get { return (this.DataContext as MainWindowViewModel); }
        }
        public void InitMainWindow( Subject<bool> closeSplashSubject, ConfigurationControl config )
        {
            InitializeComponent();
            var pageNavigationService = new PageNavigationService( this.MainFrame.NavigationService );

            var vm = new MainWindowViewModel(
                new MainWindowService( this ),
                new MainWindowPageNavigator( pageNavigationService ),
                closeSplashSubject,
                config );

            DataContext = vm;

            this.MainFrame.Navigate( new MainTabPage( vm ) );
        }

        private void Window_Closing( object sender, System.ComponentModel.CancelEventArgs e )
        {
            // The || short-circuits, so CancelRemotePanelTask is called only when the first cancel
            // returned true. Either refusal keeps the window open and skips disposal.
            if (!this.Vm.CancelEditSettingsWithEditorTask() || !this.Vm.CancelRemotePanelTask())
            {
                e.Cancel = true;
                return;
            }

            this.Vm.DisposeIObservable();
        }

        private void Window_Loaded( object sender, RoutedEventArgs e )
        {
            PlatformAccess.Instance.FilePathPermissionCheckScenario( this.Vm.Configuration );
            PlatformAccess.Instance.IsRemoveOldFlowFromAutoConfigProfileScenario();
            this.Vm.LoadedCommand.Execute(e);
        }
    }
}

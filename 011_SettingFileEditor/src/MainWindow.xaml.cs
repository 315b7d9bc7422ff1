/*
 * Main editor window whose constructor runs gating steps before any UI is built: an optional
 * language picker, then an EULA check that can end the process. After InitializeComponent, a
 * MainWindowViewModel becomes the data context and receives an export service bound to this
 * window. Closing and file drops are forwarded to that view model, and menu clicks open dialogs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SettingFileEditor.Models;
using SettingFileEditor.Properties;
using SettingFileEditor.Services;
using SettingFileEditor.ViewModels;
using SettingFileEditor.Views;
using Umbrella.Common.Util;
using UmbrellaUIModules.Common.Dialogs;
using UmbrellaUIModules.Common.Services;

namespace SettingFileEditor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns null if DataContext is not a MainWindowViewModel, so the handlers below rely on
        /// the constructor having set it.
        /// </summary>
        private MainWindowViewModel VM
        {
            get
            {
                return DataContext as MainWindowViewModel;
            }
        }

        public MainWindow(bool isAdvancesMode = false)
        {
            // The language dialog opens when the command line asks for language selection, or when
            // either Shift key is held down at the moment the window is constructed.
            var commands = CommandLineInterface.Get();
            //init display language
            if (commands.Contains(CommandLineOperationType.SelectLang) ||
                (Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) > 0 ||
                (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) > 0)
            {
                new SelectLanguageDialog().ShowDialog();
            }

            // Exits with code 0 after the caution dialog is closed, so InitializeComponent and the
            // view model are never created when the EULA is needed but not accepted.
            if (MdtEulaUtil.NeedsMdtEula()
                && !ApplicationAuthenticator.AlreadyAccepted)
            {
                Window messageWindow = new MessageBoxDialog(Properties.Resources.EDITOR_TITLE, "", Properties.Resources.EDITOR_EULA_ERROR, MessageType.Caution, ButtonType.OK);
                messageWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                messageWindow.ShowDialog();
                Environment.Exit(0);
            }

            InitializeComponent();

            DataContext = new MainWindowViewModel(new ExportWindowService(this), isAdvancesMode);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window open whenever the view model's WindowClose returns
            // false.
            if (!VM.WindowClose())
            {
                e.Cancel = true;
            }
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            new AboutWindow().ShowDialongOnCenter(this);
        }


        private async void DockPanel_Drop(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.None;
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                // Only the first dropped path is opened, and any further files in the same drop
                // are ignored. Effects was already set to None above, whatever the outcome.
                var filepath = ((string[])e.Data.GetData(DataFormats.FileDrop))[0];
                await VM.OpenSettingFileExecuteAsync(filepath).ConfigureAwait(true);
            }
        }

        private void LicenseMenuItem_Click(object sender, RoutedEventArgs e)
        {
            var license = new LicenseWindowService(this);
            license.ShowDialog();
        }
    }
}

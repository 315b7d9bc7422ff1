using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views
{
    /// <summary>
    /// The code that opens it sets its view model as DataContext.
    /// </summary>
    public partial class DeviceMasterSettingsProfileDialog : Window
    {
        public DeviceMasterSettingsProfileDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each new settings file path, typed or browsed, goes to the view model's check (an
        /// encrypted file asks for its password); the path the dialog opens with is no change.
        /// </summary>
        private void FilePathTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (IsLoaded)
            {
                (DataContext as ViewModels.DeviceMasterSettingsProfileViewModel)?.FilePathChangeCommand.Execute(FilePathTextBox);
            }
        }
    }
}

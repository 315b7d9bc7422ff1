using System.Diagnostics;
using System.Windows;

namespace Bralenix.Views
{
    /// <summary>
    /// Plain view; the code that opens it sets its view model as DataContext and gives the folder
    /// that holds the licence texts, which the button opens.
    /// </summary>
    public partial class LicenseDialog : Window
    {
        private readonly string _licenseFolder;

        public LicenseDialog(string licenseFolder)
        {
            _licenseFolder = licenseFolder;
            InitializeComponent();
        }

        private void OpenLicenseFolder_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(_licenseFolder);
        }
    }
}

using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views
{
    /// <summary>
    /// The code that opens it sets its view model as DataContext.
    /// </summary>
    public partial class LicenseDialog : Window
    {
        public LicenseDialog()
        {
            InitializeComponent();
        }

        /// <summary>Lists the licence files of the given folder (the installation's Licenses folder).</summary>
        public LicenseDialog(string licenseFolder) : this()
        {
            if (System.IO.Directory.Exists(licenseFolder))
            {
                LicenseFiles.ItemsSource = System.IO.Directory.GetFiles(licenseFolder).Select(System.IO.Path.GetFileName).ToList();
            }
        }
    }
}

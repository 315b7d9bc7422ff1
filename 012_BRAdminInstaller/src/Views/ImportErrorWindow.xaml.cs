using System.Windows;

namespace BRAdmin.Installer.Views
{
    public partial class ImportErrorWindow : Window
    {
        /// <summary>
        /// The window's content is defined in its XAML, and the code adds nothing to it.
        /// </summary>
        public ImportErrorWindow()
        {
            InitializeComponent();
        }
    }
}

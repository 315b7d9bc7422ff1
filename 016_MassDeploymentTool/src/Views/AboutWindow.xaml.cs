/*
 * A plain about dialog that strips its title-bar icon once the window's source is initialized and
 * closes when OK is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using UmbrellaUIModules.Views.Helper;

namespace MassDeploymentTool.Views
{
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            IconHelper.RemoveIcon(this);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (this == null) { return; }
            this.Close();
        }
    }
}

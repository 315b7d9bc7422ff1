/*
 * Code-behind for the devices tab user control; its constructor only builds the component tree
 * defined in XAML.
 */
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// Interaction logic for DevicesTabUserControl.xaml
    /// </summary>
    public partial class DevicesTabUserControl : UserControl
    {
        public DevicesTabUserControl()
        {
            InitializeComponent();
        }
    }
}

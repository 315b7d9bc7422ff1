using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// Interaction logic for DeviceMasterSettings.xaml
    /// </summary>
    public partial class DeviceMasterSettings : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; behaviour comes from bindings.
        /// </summary>
        public DeviceMasterSettings()
        {
            InitializeComponent();
        }
    }
}

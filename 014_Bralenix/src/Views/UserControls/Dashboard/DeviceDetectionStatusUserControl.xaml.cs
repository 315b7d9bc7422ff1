using System.Windows.Controls;

namespace Bralenix.Views.UserControls.Dashboard
{
    /// <summary>
    /// Device detection status panel of the dashboard (bound to DeviceDetectionStatusViewModel).
    /// </summary>
    public partial class DeviceDetectionStatusUserControl : UserControl
    {
        public DeviceDetectionStatusUserControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind for the SendDeviceListErrorConnectionUserControl view; its constructor only builds
 * the component tree defined in XAML.
 */
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// SendDeviceListErrorConnectionUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class SendDeviceListErrorConnectionUserControl : UserControl
    {
        public SendDeviceListErrorConnectionUserControl()
        {
            InitializeComponent();
        }
    }
}

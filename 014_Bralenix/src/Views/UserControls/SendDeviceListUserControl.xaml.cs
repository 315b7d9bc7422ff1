/*
 * Code-behind for the send device list user control; its constructor only builds the component
 * tree defined in XAML.
 */
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// SendDeviceListUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class SendDeviceListUserControl : UserControl
    {
        public SendDeviceListUserControl()
        {
            InitializeComponent();
        }
    }
}

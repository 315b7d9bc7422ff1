/*
 * Code-behind for the network user control; its constructor only builds the component tree defined
 * in XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// NetworkUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class NetworkUserControl : UserControl
    {
        public NetworkUserControl()
        {
            InitializeComponent();
        }
    }
}

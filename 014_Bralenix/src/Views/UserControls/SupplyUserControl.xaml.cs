/*
 * Loads the control's markup in its constructor and defines nothing else.
 */
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// SupplyUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SupplyUserControl
    {
        public SupplyUserControl()
        {
            InitializeComponent();
        }
    }
}

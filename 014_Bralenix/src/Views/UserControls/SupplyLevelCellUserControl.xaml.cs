/*
 * The constructor only loads the cell's markup; the code adds no logic of its own.
 */
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// SupplyLevelCellUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SupplyLevelCellUserControl
    {
        public SupplyLevelCellUserControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Dashboard code-behind that only loads the control's XAML layout, adding no logic.
 */
using System.Windows.Controls;

namespace Bralenix.Views.UserControls.Dashboard
{
    public partial class ClientSummaryUserControl : UserControl
    {
        public ClientSummaryUserControl()
        {
            InitializeComponent();
        }
    }
}

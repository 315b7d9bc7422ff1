/*
 * Code-behind that only loads the task detail control's XAML layout, adding no logic.
 */
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    public partial class WorkingTaskDetailUserControl : UserControl
    {
        public WorkingTaskDetailUserControl()
        {
            this.InitializeComponent();
        }
    }
}

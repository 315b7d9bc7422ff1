/*
 * Code-behind holding no logic beyond building the control from its markup.
 */
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    public partial class ManageSolutionsUserControl
    {
        public ManageSolutionsUserControl()
        {
            InitializeComponent();
        }
    }
}

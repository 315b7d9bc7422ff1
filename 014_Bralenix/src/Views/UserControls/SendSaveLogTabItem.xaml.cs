/*
 * Creates the tab item from its markup; it adds no behavior.
 */
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    public partial class SendSaveLogTabItem
    {
        public SendSaveLogTabItem()
        {
            InitializeComponent();
        }
    }
}

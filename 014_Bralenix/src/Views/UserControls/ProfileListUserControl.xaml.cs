/*
 * Code-behind for the profile list user control; its constructor only builds the component tree
 * defined in XAML.
 */
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// Interaction logic for ProfileListUserControl.xaml
    /// </summary>
    public partial class ProfileListUserControl : UserControl
    {
        public ProfileListUserControl()
        {
            InitializeComponent();
        }
    }
}

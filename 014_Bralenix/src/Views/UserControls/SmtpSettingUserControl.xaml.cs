using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// SmtpSettingUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SmtpSettingUserControl
    {
        public SmtpSettingUserControl()
        {
            // This loads the authentication, password and SSL controls from the XAML.
            InitializeComponent();
        }
    }
}

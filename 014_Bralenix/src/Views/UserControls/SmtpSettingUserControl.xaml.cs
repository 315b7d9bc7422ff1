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
            // Once loaded, the view model turns off cut, copy and paste in the password box.
            Loaded += (sender, e) => (DataContext as ViewModels.SmtpSettingViewModel)?.LoadedCommand.Execute(PasswordBox);
        }
    }
}

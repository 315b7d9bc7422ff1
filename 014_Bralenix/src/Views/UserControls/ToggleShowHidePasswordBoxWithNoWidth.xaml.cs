using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views.UserControls
{
    /// <summary>
    /// A password box whose text a toggle shows or hides; Password binds two-way.
    /// </summary>
    public partial class ToggleShowHidePasswordBoxWithNoWidth : UserControl
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            nameof(Password), typeof(string), typeof(ToggleShowHidePasswordBoxWithNoWidth),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        public string Password
        {
            get { return (string)GetValue(PasswordProperty); }
            set { SetValue(PasswordProperty, value); }
        }

        public ToggleShowHidePasswordBoxWithNoWidth()
        {
            InitializeComponent();
            // Checked shows the plain-text box and unchecked the masked one, so exactly one of the
            // two is visible after any toggle.
            ShowToggle.Checked += (s, e) => { ShownBox.Visibility = Visibility.Visible; HiddenBox.Visibility = Visibility.Collapsed; };
            ShowToggle.Unchecked += (s, e) => { ShownBox.Visibility = Visibility.Collapsed; HiddenBox.Visibility = Visibility.Visible; };
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = ((ToggleShowHidePasswordBoxWithNoWidth)d).HiddenBox;
            // Setting the box raises PasswordChanged, which writes Password back. Comparing first
            // ends that round trip and leaves the box as it is when the value came from the box.
            if (box.Password != (string)e.NewValue)
            {
                // A null Password clears the box.
                box.Password = (string)e.NewValue ?? string.Empty;
            }
        }

        private void HiddenBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            Password = HiddenBox.Password;
        }
    }
}

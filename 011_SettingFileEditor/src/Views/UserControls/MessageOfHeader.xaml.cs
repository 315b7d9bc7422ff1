/*
 * Backs a dialog header control with two dependency properties, Message and Icon, which bindings
 * and styles can set. The CLR wrappers only forward to GetValue and SetValue.
 */
using System.Windows;


namespace SettingFileEditor.Views.UserControls
{
    /// <summary>
    /// The head of a dialog: a system icon and the message beside it.
    /// </summary>
    public partial class MessageOfHeader : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// When unset, Message reads as an empty string, not null.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register(nameof(Message), typeof(string), typeof(MessageOfHeader), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to Question, not None, although None is the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(SystemIconType), typeof(MessageOfHeader), new PropertyMetadata(SystemIconType.Question));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public SystemIconType Icon
        {
            get { return (SystemIconType)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public MessageOfHeader()
        {
            InitializeComponent();
        }
    }

    public enum SystemIconType
    {
        None,
        Information,
        Question,
        Warning,
        Error
    }
}

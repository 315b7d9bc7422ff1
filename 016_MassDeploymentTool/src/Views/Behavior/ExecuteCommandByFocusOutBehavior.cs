/*
 * Executes a bound Command when the text box loses logical or keyboard focus. It does so only when
 * a command is set, the command can execute with a null parameter, and the text is non-empty.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;
using System.Windows.Input;
using System.Windows.Controls;

namespace MassDeploymentTool.Views.Behavior
{
    /// <summary>
    /// テキストボックスのフォーカスアウト時にCommandを実行するビヘイビア
    /// </summary>
    public class ExecuteCommandByFocusOutBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.LostFocus += AssociatedObject_LostFocus;
            // Both events route to ExecuteCommand independently, each passing the box's current
            // text.
            AssociatedObject.LostKeyboardFocus += AssociatedObject_LostKeyboardFocus;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.LostFocus -= AssociatedObject_LostFocus;
            AssociatedObject.LostKeyboardFocus -= AssociatedObject_LostKeyboardFocus;
            base.OnDetaching();
        }

        private void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox text = (TextBox)sender;
            this.ExecuteCommand(text.Text);
        }

        private void AssociatedObject_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox text = (TextBox)sender;
            this.ExecuteCommand(text.Text);
        }

        /// <summary>
        /// Checks run in order: missing command, refusal by CanExecute, then empty text each return
        /// without executing; text "" does nothing.
        /// </summary>
        private void ExecuteCommand(string str)
        {
            if (Command == null) { return; }
            if (!Command.CanExecute(null)) { return; }
            if (string.IsNullOrEmpty(str)) { return; }
            Command.Execute(null);
        }

        /// <summary>
        /// Registered as a dependency property so the command can be bound in XAML.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(
            "Command",
            typeof(ICommand),
            typeof(ExecuteCommandByFocusOutBehavior),
            new FrameworkPropertyMetadata());

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }
}

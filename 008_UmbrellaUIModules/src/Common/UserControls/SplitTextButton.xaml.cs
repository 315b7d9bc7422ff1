/*
 * Backs a split button made of a text button and a pull-down menu. Mouse handlers set
 * ColorStateOver and ColorStateDown while the pointer is over or pressing the control, and
 * AnyEnabled follows textButton.IsEnabled. When the pull-down opens, the items of the SubMenu
 * property are copied into pullDown as new MenuItem objects carrying each item's header and
 * command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace UmbrellaUIModules.Common.UserControls
{
    /// <summary>
    /// SplitTextButton.xaml の相互作用ロジック
    /// </summary>
    public partial class SplitTextButton : UserControl
    {
        public SplitTextButton()
        {
            InitializeComponent();
        }
        /// <summary>
        /// DistinctUntilChanged makes these notify only on an actual change of value; AnyEnabled
        /// starts true to match an enabled button.
        /// </summary>
        public Reactive.Bindings.ReactiveProperty<bool> ColorStateOver { get; } = new Reactive.Bindings.ReactiveProperty<bool>(mode: Reactive.Bindings.ReactivePropertyMode.DistinctUntilChanged);
        public Reactive.Bindings.ReactiveProperty<bool> ColorStateDown { get; } = new Reactive.Bindings.ReactiveProperty<bool>(mode: Reactive.Bindings.ReactivePropertyMode.DistinctUntilChanged);
        public Reactive.Bindings.ReactiveProperty<bool> AnyEnabled { get; } = new Reactive.Bindings.ReactiveProperty<bool>(mode: Reactive.Bindings.ReactivePropertyMode.DistinctUntilChanged, initialValue: true);
        public string ButtonContent
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        /// <summary>
        /// The field is named TextProperty but the property is registered under the name
        /// ButtonContent, which is the name that bindings and XAML must use.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(ButtonContent), typeof(string), typeof(SplitTextButton));

        public Menu SubMenu
        {
            get => (Menu)GetValue(SubMenuProperty);
            set => SetValue(SubMenuProperty, value);
        }
        public static readonly DependencyProperty SubMenuProperty = DependencyProperty.Register(nameof(SubMenu), typeof(Menu), typeof(SplitTextButton));

        public ICommand ButtonCommand
        {
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }

        public static readonly DependencyProperty ButtonCommandProperty = DependencyProperty.Register(nameof(ButtonCommand), typeof(ICommand), typeof(SplitTextButton));

        /// <summary>
        /// Returns once pullDown holds more than one item, so later openings do not append
        /// SubMenu's items again. SubMenu must be set and hold only MenuItem instances, or the
        /// foreach throws.
        /// </summary>
        private void PullDown_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (this.pullDown.Items.Count > 1)
            {
                return;
            }
            // SubMenu receives this control's DataContext before each Command is read, so command
            // bindings on its items can resolve against the same data.
            this.SubMenu.DataContext = this.DataContext;
            foreach (MenuItem subMenuItem in this.SubMenu.Items)
            {
                MenuItem item = new MenuItem()
                {
                    Header = subMenuItem.Header,
                    Command = subMenuItem.Command
                };
                this.pullDown.Items.Add(item);
            }
        }

        #region イベント
        /// <summary>
        /// These handlers only set the hover and press flags that the view observes.
        /// </summary>
        private void Event_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ColorStateOver.Value = true;
        }

        private void Event_MouseLeave(object sender, MouseEventArgs e)
        {
            this.ColorStateOver.Value = false;
        }

        private void Event_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ColorStateDown.Value = true;
        }

        private void Event_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ColorStateDown.Value = false;
        }

        private void ImageButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // AnyEnabled follows textButton here, read directly rather than from the event
            // arguments.
            this.AnyEnabled.Value = textButton.IsEnabled;
        }
        #endregion
    }
}

/*
 * Backs a split button made of an image button and a pull-down menu. Mouse handlers set
 * ColorStateOver and ColorStateDown while the pointer is over or pressing the control, and
 * AnyEnabled follows imageButton.IsEnabled, giving the view three observable state flags. When the
 * pull-down opens, the items of the SubMenu property are copied into pullDown as new MenuItem
 * objects carrying each item's header and command.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Reactive.Bindings;

namespace UmbrellaUIModules.Common.UserControls
{
    /// <summary>
    /// SplitButton.xaml の相互作用ロジック
    /// </summary>
    public partial class SplitButton : UserControl
    {
        public SplitButton()
        {
            InitializeComponent();
        }
        /// <summary>
        /// DistinctUntilChanged makes these notify only when the value actually changes, so
        /// repeated enter or button-down events raise nothing new; AnyEnabled starts true.
        /// </summary>
        public ReactiveProperty<bool> ColorStateOver { get; private set; } = new ReactiveProperty<bool>(mode: ReactivePropertyMode.DistinctUntilChanged);
        public ReactiveProperty<bool> ColorStateDown { get; private set; } = new ReactiveProperty<bool>(mode: ReactivePropertyMode.DistinctUntilChanged);
        public ReactiveProperty<bool> AnyEnabled { get; private set; } = new ReactiveProperty<bool>(mode: ReactivePropertyMode.DistinctUntilChanged, initialValue: true);
        public Uri ImageSource
        {
            get
            {
                return (Uri)GetValue(ImageSourceProperty);
            }
            set
            {
                this.SetValue(ImageSourceProperty, value);
            }
        }

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(nameof(ImageSource), typeof(Uri), typeof(SplitButton));

        public Menu SubMenu
        {
            get => (Menu)GetValue(SubMenuProperty);
            set => SetValue(SubMenuProperty, value);
        }
        public static readonly DependencyProperty SubMenuProperty = DependencyProperty.Register(nameof(SubMenu), typeof(Menu), typeof(SplitButton));

        public ICommand ButtonCommand
        {
            get => (ICommand)GetValue(ButtonCommandProperty);
            set => SetValue(ButtonCommandProperty, value);
        }

        public static readonly DependencyProperty ButtonCommandProperty = DependencyProperty.Register(nameof(ButtonCommand), typeof(ICommand), typeof(SplitButton));

        /// <summary>
        /// Returns once pullDown holds more than one item, so after SubMenu's items have been
        /// appended, later openings do not append them again. SubMenu must be set, and each of its
        /// items must be a MenuItem or the foreach cast throws InvalidCastException.
        /// </summary>
        private void pullDown_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            if (this.pullDown.Items.Count > 1)
            {
                return;
            }
            // Gives SubMenu this control's DataContext before Command is read, so command bindings
            // on its items can resolve against the same data.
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
        private void event_MouseEnter(object sender, MouseEventArgs e)
        {
            this.ColorStateOver.Value = true;
        }

        private void event_MouseLeave(object sender, MouseEventArgs e)
        {
            this.ColorStateOver.Value = false;
        }

        private void event_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.ColorStateDown.Value = true;
        }

        private void event_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.ColorStateDown.Value = false;
        }

        private void imageButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reads imageButton.IsEnabled directly; the event's new value gives the same state.
            this.AnyEnabled.Value = imageButton.IsEnabled;
        }
        #endregion
    }
}

/*
 * A templated WPF control that shows a group's name, count and image, plus an edit/delete menu
 * that fades in while the mouse is over the main grid. Values arrive through dependency
 * properties. Each change callback copies the new value into the matching named template part, but
 * only once that part has been found. OnApplyTemplate looks up every part and pushes all current
 * property values into them, so values set before the template exists still appear. Mouse enter
 * and leave on the main grid start keyframe animations on the menu's Visibility and Opacity.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace UmbrellaUIModules.Common.UserControls
{
    /// <summary>
    /// The control draws nothing itself; its look and its named parts come from the default style
    /// selected in the static constructor.
    /// </summary>
    public class Pro4GroupCustomControl : System.Windows.Controls.Control
    {
        /// <summary>
        /// DependencyPropery : GroupNameプロパティ
        /// </summary>
        public static readonly DependencyProperty GroupNameProperty =
             DependencyProperty.Register("GroupName",
                                         typeof(string),
                                         typeof(Pro4GroupCustomControl),
                                         new FrameworkPropertyMetadata("", GroupNameChanged));

        /// <summary>
        /// Defaults to an empty string. The value becomes the text and tooltip of the name block
        /// and also the tooltip of the count block.
        /// </summary>
        public string GroupName
        {
            get => (string)GetValue(GroupNameProperty);
            set => SetValue(GroupNameProperty, value);
        }

        private static void GroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Template parts stay null until OnApplyTemplate runs, so an early change is skipped
            // here and copied later by OnApplyTemplate; the property pattern both null-checks and
            // binds the part.
            if ((d as Pro4GroupCustomControl)?.GroupNameTextBlock is { } groupNameTextBlock)
            {
                groupNameTextBlock.Text = (d as Pro4GroupCustomControl).GroupName;
                groupNameTextBlock.ToolTip = (d as Pro4GroupCustomControl).GroupName;
            }
            if ((d as Pro4GroupCustomControl)?.GroupCountTextBlock is { } groupCountTextBlock)
            {
                // The count block's tooltip shows the group name, not the count, so hovering
                // either block shows the full name.
                groupCountTextBlock.ToolTip = (d as Pro4GroupCustomControl).GroupName;
            }
        }

        /// <summary>
        /// DependencyPropery : GroupCountプロパティ
        /// </summary>
        public static readonly DependencyProperty GroupCountProperty =
             DependencyProperty.Register("GroupCount",
                                         typeof(string),
                                         typeof(Pro4GroupCustomControl),
                                         new FrameworkPropertyMetadata("", GroupCountChanged));

        /// <summary>
        /// Typed as string, so the caller formats the number (for example "12") and it is shown
        /// as-is.
        /// </summary>
        public string GroupCount
        {
            get => (string)GetValue(GroupCountProperty);
            set => SetValue(GroupCountProperty, value);
        }

        private static void GroupCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as Pro4GroupCustomControl)?.GroupCountTextBlock is { } groupCountTextBlock)
            {
                groupCountTextBlock.Text = (d as Pro4GroupCustomControl).GroupCount;
            }
        }

        /// <summary>
        /// DependencyPropery : ImageSourceプロパティ
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
             DependencyProperty.Register("ImageSource",
                                         typeof(ImageSource),
                                         typeof(Pro4GroupCustomControl),
                                         new FrameworkPropertyMetadata(null, ImageSourceChanged));

        /// <summary>
        /// Defaults to null, which leaves the image part with no source.
        /// </summary>
        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        private static void ImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting null here clears the picture already shown.
            if ((d as Pro4GroupCustomControl)?.GroupImage is { } groupImage)
            {
                groupImage.Source = (d as Pro4GroupCustomControl).ImageSource;
            }
        }

        /// <summary>
        /// DependencyPropery : MenuVisibilityプロパティ
        /// </summary>
        public static readonly DependencyProperty MenuVisibilityProperty =
             DependencyProperty.Register("MenuVisibility",
                                         typeof(System.Windows.Visibility),
                                         typeof(Pro4GroupCustomControl),
                                         new FrameworkPropertyMetadata(System.Windows.Visibility.Collapsed, MenuVisibilityChanged));

        /// <summary>
        /// Defaults to Collapsed and controls MenuGrid. This is separate from the hover animation,
        /// which targets EditMenu.
        /// </summary>
        public System.Windows.Visibility MenuVisibility
        {
            get => (System.Windows.Visibility)GetValue(MenuVisibilityProperty);
            set => SetValue(MenuVisibilityProperty, value);
        }

        private static void MenuVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as Pro4GroupCustomControl)?.MenuGrid is { } menuGrid)
            {
                menuGrid.Visibility = (d as Pro4GroupCustomControl).MenuVisibility;
            }
        }

        /// <summary>
        /// DependencyPropery : EditableMenuItemTextプロパティ
        /// </summary>
        public static readonly DependencyProperty EditableMenuItemTextProperty =
             DependencyProperty.Register("EditableMenuItemText",
                                         typeof(string),
                                         typeof(Pro4GroupCustomControl),
                                         new FrameworkPropertyMetadata("", EditableMenuItemTextChanged));

        public string EditableMenuItemText
        {
            get => (string)GetValue(EditableMenuItemTextProperty);
            set => SetValue(EditableMenuItemTextProperty, value);
        }

        private static void EditableMenuItemTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Uses MenuGrid being found as the sign that the template has been applied, then sets
            // the edit item's header.
            if ((d as Pro4GroupCustomControl)?.MenuGrid is { } menuGrid)
            {
                (d as Pro4GroupCustomControl).EditMenuItem.Header = (d as Pro4GroupCustomControl).EditableMenuItemText;
            }
        }

        /// <summary>
        /// DependencyPropery : EditMenuCommandプロパティ
        /// </summary>
        public static readonly DependencyProperty EditMenuCommandProperty =
             DependencyProperty.Register("EditMenuCommand",
                                         typeof(ICommand),
                                         typeof(Pro4GroupCustomControl),
                                         new FrameworkPropertyMetadata(null, EditMenuCommandChanged));

        /// <summary>
        /// Handed to EditMenuItem.Command, so the MenuItem itself invokes the command with
        /// EditMenuCommandParameter and follows its CanExecute.
        /// </summary>
        public ICommand EditMenuCommand
        {
            get => (ICommand)GetValue(EditMenuCommandProperty);
            set => SetValue(EditMenuCommandProperty, value);
        }

        private static void EditMenuCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as Pro4GroupCustomControl)?.EditMenuItem is { } editMenuItem)
            {
                editMenuItem.Command = (d as Pro4GroupCustomControl).EditMenuCommand;
            }
        }

        /// <summary>
        /// DependencyPropery : EditMenuCommandParameterプロパティ
        /// </summary>
        public static readonly DependencyProperty EditMenuCommandParameterProperty =
             DependencyProperty.Register("EditMenuCommandParameter",
                                         typeof(object),
                                         typeof(Pro4GroupCustomControl),
                                         new FrameworkPropertyMetadata(null, EditMenuCommandParameterChanged));

        /// <summary>
        /// Any object; passed through untouched as the edit item's CommandParameter.
        /// </summary>
        public object EditMenuCommandParameter
        {
            get => GetValue(EditMenuCommandParameterProperty);
            set => SetValue(EditMenuCommandParameterProperty, value);
        }

        private static void EditMenuCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as Pro4GroupCustomControl)?.EditMenuItem is { } editMenuItem)
            {
                editMenuItem.CommandParameter = (d as Pro4GroupCustomControl).EditMenuCommandParameter;
            }
        }

        /// <summary>
        /// DependencyPropery : DeleteMenuCommandプロパティ
        /// </summary>
        public static readonly DependencyProperty DeleteMenuCommandProperty =
             DependencyProperty.Register("DeleteMenuCommand",
                                         typeof(ICommand),
                                         typeof(Pro4GroupCustomControl),
                                         new FrameworkPropertyMetadata(null, DeleteMenuCommandChanged));

        /// <summary>
        /// Handed to DeleteMenuItem.Command, which works the same way as the edit item.
        /// </summary>
        public ICommand DeleteMenuCommand
        {
            get => (ICommand)GetValue(DeleteMenuCommandProperty);
            set => SetValue(DeleteMenuCommandProperty, value);
        }

        private static void DeleteMenuCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as Pro4GroupCustomControl)?.DeleteMenuItem is { } deleteMenuItem)
            {
                deleteMenuItem.Command = (d as Pro4GroupCustomControl).DeleteMenuCommand;
            }
        }

        /// <summary>
        /// DependencyPropery : DeleteMenuCommandParameterプロパティ
        /// </summary>
        public static readonly DependencyProperty DeleteMenuCommandParameterProperty =
             DependencyProperty.Register("DeleteMenuCommandParameter",
                                         typeof(object),
                                         typeof(Pro4GroupCustomControl),
                                         new FrameworkPropertyMetadata(null, DeleteMenuCommandParameterChanged));

        /// <summary>
        /// Any object; passed through as the delete item's CommandParameter.
        /// </summary>
        public object DeleteMenuCommandParameter
        {
            get => GetValue(DeleteMenuCommandParameterProperty);
            set => SetValue(DeleteMenuCommandParameterProperty, value);
        }
        private static void DeleteMenuCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as Pro4GroupCustomControl)?.DeleteMenuItem is { } deleteMenuItem)
            {
                deleteMenuItem.CommandParameter = (d as Pro4GroupCustomControl).DeleteMenuCommandParameter;
            }
        }

        /// <summary>
        /// Kept between template applications so the mouse handlers can be detached from the
        /// previous grid before a new one is looked up.
        /// </summary>
        private Grid MainGrid;

        private MenuItem EditMenuItem;

        private MenuItem DeleteMenuItem;

        private TextBlock GroupNameTextBlock;

        private TextBlock GroupCountTextBlock;

        private Image GroupImage;

        private Grid MenuGrid;

        /// <summary>
        /// The element whose Visibility and Opacity the hover animations drive.
        /// </summary>
        private Menu EditMenu;

        static Pro4GroupCustomControl()
        {
            // Makes WPF resolve this control's default style by its own type key, which supplies
            // the template and the named parts looked up in OnApplyTemplate.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Pro4GroupCustomControl), new FrameworkPropertyMetadata(typeof(Pro4GroupCustomControl)));
        }

        /// <summary>
        /// Runs the edit command with its parameter directly, without checking CanExecute; does
        /// nothing when no command is set.
        /// </summary>
        private void ClickEditButton(object sender, RoutedEventArgs e)
        {
            EditMenuCommand?.Execute(EditMenuCommandParameter);
        }

        /// <summary>
        /// Same pattern as the edit handler, using the delete command and its parameter.
        /// </summary>
        private void ClickDeleteButton(object sender, RoutedEventArgs e)
        {
            DeleteMenuCommand?.Execute(DeleteMenuCommandParameter);
        }

        /// <summary>
        /// The order matters: detach the old handlers, look up the new parts, attach the handlers,
        /// then copy every current property value into the parts.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A template can be applied more than once. Detaching from the old grid stops it from
            // still firing hover animations and keeps handlers from piling up.
            if (MainGrid != null)
            {
                // MouseEnter/MouseLeaveイベントハンドラを削除
                MainGrid.MouseEnter -= MainGrid_MouseEnter;
                MainGrid.MouseLeave -= MainGrid_MouseLeave;
            }

            // Each name must match an x:Name in the template; `as` yields null when a part is
            // missing or has another type.
            EditMenuItem = GetTemplateChild("EditMenuItem") as MenuItem;
            DeleteMenuItem = GetTemplateChild("DeleteMenuItem") as MenuItem;

            GroupNameTextBlock = GetTemplateChild("Part_GroupNameTextBlock") as TextBlock;
            GroupCountTextBlock = GetTemplateChild("Part_GroupCountTextBlock") as TextBlock;
            GroupImage = GetTemplateChild("Part_GroupImage") as Image;
            MenuGrid = GetTemplateChild("Part_MenuGrid") as Grid;

            EditMenuItem = GetTemplateChild("EditMenuItem") as MenuItem;

            MainGrid = GetTemplateChild("Part_MainGrid") as Grid;
            // The menu part is looked up as CustomMenu and stored in the Menu-typed field.
            EditMenu = GetTemplateChild("Part_EditMenu") as CustomMenu;

            // MouseEnter/MouseLeaveイベントハンドラを追加
            MainGrid.MouseEnter += MainGrid_MouseEnter;
            MainGrid.MouseLeave += MainGrid_MouseLeave;

            // Change callbacks that fired before the template existed were skipped, so the current
            // values are applied here.
            GroupNameTextBlock.Text = GroupName;
            GroupNameTextBlock.ToolTip = GroupName;

            GroupCountTextBlock.Text = GroupCount;
            // As in GroupNameChanged, the count block's tooltip is the group name.
            GroupCountTextBlock.ToolTip = GroupName;

            GroupImage.Source = ImageSource;

            MenuGrid.Visibility = MenuVisibility;

            // The header, command and parameter are all set here because their callbacks only
            // reach the items once the template exists.
            EditMenuItem.Header = EditableMenuItemText;
            EditMenuItem.Command = EditMenuCommand;
            EditMenuItem.CommandParameter = EditMenuCommandParameter;

            DeleteMenuItem.Command = DeleteMenuCommand;
            DeleteMenuItem.CommandParameter = DeleteMenuCommandParameter;
        }

        #region Event Handlers --------------------------------------------------
        /// <summary>
        /// Shows the menu at 0 ms, so it is visible and hit-testable at once, then fades opacity to
        /// 1 over 100 ms.
        /// </summary>
        private void MainGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            BeginToDisplayMenuAnitmation(TimeSpan.FromMilliseconds(0), Visibility.Visible, TimeSpan.FromMilliseconds(100), 1);
        }

        private void MainGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            // Fades opacity to 0 over 100 ms and collapses the menu only at 100 ms, so the fade
            // finishes before the menu disappears.
            BeginToDisplayMenuAnitmation(TimeSpan.FromMilliseconds(100), Visibility.Collapsed, TimeSpan.FromMilliseconds(100), 0);
        }
        #endregion ==========

        #region Animation -------------------------------------------------------
        /// <summary>
        /// Starts two keyframe animations on EditMenu. BeginAnimation replaces any running
        /// animation on the same property, so a quick enter then leave reverses from the current
        /// state. By default the animations hold their final value, so that value overrides any
        /// local Visibility or Opacity on the menu.
        /// </summary>
        private void BeginToDisplayMenuAnitmation(TimeSpan menuVisibilityTime, System.Windows.Visibility menuVisibility, TimeSpan menuOpacityTime, double opacity)
        {
            // メニューの表示設定
            {
                // A discrete keyframe jumps straight to the given Visibility at its key time, with
                // no in-between values.
                var discrete = new DiscreteObjectKeyFrame(menuVisibility, menuVisibilityTime);

                var animation = new ObjectAnimationUsingKeyFrames();
                animation.KeyFrames.Add(discrete);
                // Grid.VisibilityProperty resolves to the UIElement property, so it applies to the
                // Menu as well.
                EditMenu.BeginAnimation(Grid.VisibilityProperty, animation);
            }

            // メニュー表示アニメーション
            {
                // With no easing function, the opacity moves linearly from its current value to
                // the target. For example, leaving halfway through a fade-in goes from 0.5 to 0
                // over 100 ms.
                var easingDouble = new EasingDoubleKeyFrame(opacity, menuOpacityTime);

                var keyFrames = new DoubleAnimationUsingKeyFrames();
                keyFrames.KeyFrames.Add(easingDouble);
                // Grid.OpacityProperty is likewise the inherited UIElement.OpacityProperty.
                EditMenu.BeginAnimation(Grid.OpacityProperty, keyFrames);
            }
        }
        #endregion ==========
    }
}

/*
 * A lookless WPF control that shows a device group's name, count and image, plus a menu grid whose
 * edit menu can fade in and out on hover. Each dependency property's change callback copies the
 * new value into its named template part, but only once that part has been found. OnApplyTemplate
 * finds the parts and pushes every current value into them, so values set before the template is
 * applied still appear. Mouse enter and leave on the main grid animate the edit menu's visibility
 * and opacity, and only while IsHideImageSource is non-null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace UmbrellaUIModules.Common.UserControls
{
    /// <summary>
    /// Control the display of Pro dashboards
    /// </summary>
    public class Pro4GroupDashboardCustomControl : Control
    {
        static Pro4GroupDashboardCustomControl()
        {
            // Makes WPF look up this control's default style, and so its template, by this type
            // rather than by Control. Without it none of the Part_ elements would exist, and
            // OnApplyTemplate would find nothing.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Pro4GroupDashboardCustomControl), new FrameworkPropertyMetadata(typeof(Pro4GroupDashboardCustomControl)));
        }

        /// <summary>Display Device Group Name.   
        /// </summary>
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register("GroupName", typeof(string), typeof(Pro4GroupDashboardCustomControl), new FrameworkPropertyMetadata(string.Empty, GroupNameChanged));

        /// <summary>Display Device Group Name.   
        /// </summary>
        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }


        /// <summary>
        /// Can run before OnApplyTemplate, for example when the value comes from XAML or a binding,
        /// while the part fields are still null. The null checks skip that case, and
        /// OnApplyTemplate copies the value later.
        /// </summary>
        private static void GroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Pro4GroupDashboardCustomControl customControl)
            {
                if (customControl.GroupNameTextBlock is not null)
                {
                    customControl.GroupNameTextBlock.Text = customControl.GroupName;
                    // The group name goes into both the text and the tooltip, so a name cut off by
                    // the layout can still be read on hover.
                    customControl.GroupNameTextBlock.ToolTip = customControl.GroupName;
                }

                if (customControl.GroupCountTextBlock is not null)
                {
                    // The count block's tooltip also shows the group name, not the count, which
                    // matches what OnApplyTemplate sets.
                    customControl.GroupCountTextBlock.ToolTip = customControl.GroupName;
                }
            }
        }


        /// <summary>Region DP : GroupCountProperty  
        /// Data bind property for display Device Group Count.   
        /// </summary>
        public static readonly DependencyProperty GroupCountProperty = DependencyProperty.Register("GroupCount", typeof(string), typeof(Pro4GroupDashboardCustomControl), new FrameworkPropertyMetadata(string.Empty, GroupCountChanged));

        /// <summary>
        /// Data bind property for display Device Group Count.
        /// </summary>
        public string GroupCount
        {
            get { return (string)GetValue(GroupCountProperty); }
            set { SetValue(GroupCountProperty, value); }
        }


        /// <summary>
        /// Updates only the count text; the count block's tooltip is driven by GroupName.
        /// </summary>
        private static void GroupCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Pro4GroupDashboardCustomControl customControl)
            {
                if (customControl.GroupCountTextBlock is not null)
                {
                    customControl.GroupCountTextBlock.Text = customControl.GroupCount;
                }
            }
        }


        /// <summary>
        /// Defaults to null, which leaves the group image empty until a source is set.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(Pro4GroupDashboardCustomControl), new FrameworkPropertyMetadata(null, ImageSourceChanged));


        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        private static void ImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Pro4GroupDashboardCustomControl customControl)
            {
                if (customControl.GroupImage is not null)
                {
                    customControl.GroupImage.Source = customControl.ImageSource;
                }
            }
        }



        /// <summary>Region DP : MenuVisibilityProperty  
        /// Data bind property for display menu items visible or not.   
        /// </summary>
        public static readonly DependencyProperty MenuVisibilityProperty = DependencyProperty.Register("MenuVisibility", typeof(Visibility), typeof(Pro4GroupDashboardCustomControl), new FrameworkPropertyMetadata(Visibility.Collapsed, MenuVisibilityChanged));


        /// <summary>
        /// Data bind property for display menu items visible or not.   
        /// </summary>
        public Visibility MenuVisibility
        {
            get { return (Visibility)GetValue(MenuVisibilityProperty); }
            set { SetValue(MenuVisibilityProperty, value); }
        }

        /// <summary>
        /// MenuVisibility defaults to Collapsed, so the menu grid stays hidden until this is set to
        /// Visible.
        /// </summary>
        private static void MenuVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Pro4GroupDashboardCustomControl customControl)
            {
                if (customControl.MenuGrid is not null)
                {
                    customControl.MenuGrid.Visibility = customControl.MenuVisibility;
                }
            }
        }


        /// <summary>Region DP : TreeViewToolTipProperty  
        /// Data bind property for TreeView ToolTip.   
        /// </summary>
        public static readonly DependencyProperty TreeViewToolTipProperty = DependencyProperty.Register("TreeViewToolTip", typeof(string), typeof(Pro4GroupDashboardCustomControl), new FrameworkPropertyMetadata(string.Empty, TreeViewToolTipChanged));


        /// <summary>
        /// Data bind property for TreeView ToolTip.  
        /// </summary>
        public string TreeViewToolTip
        {
            get { return (string)GetValue(TreeViewToolTipProperty); }
            set { SetValue(TreeViewToolTipProperty, value); }
        }

        /// <summary>
        /// The tooltip, command and command parameter callbacks all target the same menu item,
        /// TreeViewShowMenuItem. Each one skips silently while that item has not been found.
        /// </summary>
        private static void TreeViewToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Pro4GroupDashboardCustomControl customControl)
            {
                if (customControl.TreeViewShowMenuItem is not null)
                {
                    customControl.TreeViewShowMenuItem.ToolTip = customControl.TreeViewToolTip;
                }
            }
        }

        /// <summary>Region DP : TreeViewShowCommandProperty  
        /// Data bind property for TreeView Show menu item command .   
        /// </summary>
        public static readonly DependencyProperty TreeViewShowCommandProperty = DependencyProperty.Register("TreeViewShowCommand", typeof(ICommand), typeof(Pro4GroupDashboardCustomControl), new FrameworkPropertyMetadata(null, TreeViewShowCommandChanged));

        /// <summary>Data bind property for TreeView Show menu item command .   
        /// </summary>
        public ICommand TreeViewShowCommand
        {
            get { return (ICommand)GetValue(TreeViewShowCommandProperty); }
            set { SetValue(TreeViewShowCommandProperty, value); }
        }

        private static void TreeViewShowCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Pro4GroupDashboardCustomControl customControl)
            {
                if (customControl.TreeViewShowMenuItem is not null)
                {
                    customControl.TreeViewShowMenuItem.Command = customControl.TreeViewShowCommand;
                }
            }
        }

        /// <summary>Region DP : TreeViewShowCommandParameterProperty  
        /// Data bind property for TreeView Show menu item command parameter.   
        /// </summary>
        public static readonly DependencyProperty TreeViewShowCommandParameterProperty = DependencyProperty.Register("TreeViewShowCommandParameter", typeof(object), typeof(Pro4GroupDashboardCustomControl), new FrameworkPropertyMetadata(null, TreeViewShowCommandParameterChanged));


        /// <summary>
        /// Data bind property for TreeView Show menu item command parameter.  
        /// </summary>
        public object TreeViewShowCommandParameter
        {
            get { return GetValue(TreeViewShowCommandParameterProperty); }
            set { SetValue(TreeViewShowCommandParameterProperty, value); }
        }


        private static void TreeViewShowCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Pro4GroupDashboardCustomControl customControl)
            {
                if (customControl.TreeViewShowMenuItem is not null)
                {
                    customControl.TreeViewShowMenuItem.CommandParameter = customControl.TreeViewShowCommandParameter;
                }
            }
        }



        /// <summary>Region DP : IsHideImageSourceProperty  
        /// Data bind property for the hide image. While it is set, the menu fades in and out on mouse over.   
        /// </summary>
        public static readonly DependencyProperty IsHideImageSourceProperty = DependencyProperty.Register("IsHideImageSource", typeof(ImageSource), typeof(Pro4GroupDashboardCustomControl), new FrameworkPropertyMetadata(null, IsHideImageSourceChanged));

        /// <summary>Data bind property for the hide image. While it is set, the menu fades in and out on mouse over.   
        /// </summary>
        public ImageSource IsHideImageSource
        {
            get { return (ImageSource)GetValue(IsHideImageSourceProperty); }
            set { SetValue(IsHideImageSourceProperty, value); }
        }

        /// <summary>
        /// Besides setting the image, a non-null IsHideImageSource is what turns on the hover fade
        /// in MainGrid_MouseEnter and MainGrid_MouseLeave.
        /// </summary>
        private static void IsHideImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Pro4GroupDashboardCustomControl customControl)
            {
                if (customControl.IsHideImage is not null)
                {
                    customControl.IsHideImage.Source = customControl.IsHideImageSource;
                }
            }
        }


        /// <summary>
        /// Each field is null until OnApplyTemplate runs. After that it holds the named part, or
        /// null if the template has no element of that name and type.
        /// </summary>
        private Grid? MainGrid;
        private TextBlock? GroupNameTextBlock;
        private TextBlock? GroupCountTextBlock;
        private Image? GroupImage;
        private Grid? MenuGrid;
        private Menu? EditMenu;
        private MenuItem? TreeViewShowMenuItem;
        private Image? IsHideImage;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Removes the handlers from the grid found by a previous template before the field is
            // replaced. Otherwise re-applying a template would leave the old grid still driving
            // the menu animation.
            if (MainGrid is not null)
            {
                MainGrid.MouseEnter -= MainGrid_MouseEnter;
                MainGrid.MouseLeave -= MainGrid_MouseLeave;
            }

            // The `as` casts give null, not an exception, when a part is absent or has a different
            // type.
            GroupNameTextBlock = GetTemplateChild("Part_GroupNameTextBlock") as TextBlock;
            GroupCountTextBlock = GetTemplateChild("Part_GroupCountTextBlock") as TextBlock;
            GroupImage = GetTemplateChild("Part_GroupImage") as Image;
            MenuGrid = GetTemplateChild("Part_MenuGrid") as Grid;
            MainGrid = GetTemplateChild("Part_MainGrid") as Grid;
            // EditMenu is used only as the target of the hover animation.
            EditMenu = GetTemplateChild("Part_EditMenu") as CustomMenu;
            TreeViewShowMenuItem = GetTemplateChild("TreeViewShowMenuItem") as MenuItem;
            IsHideImage = GetTemplateChild("Part_IsHideImage") as Image;

            // MainGrid, both text blocks, GroupImage and MenuGrid are used from here without a
            // null check, so the template must supply them under these names and types.
            MainGrid.MouseEnter += MainGrid_MouseEnter;
            MainGrid.MouseLeave += MainGrid_MouseLeave;

            GroupNameTextBlock.Text = GroupName;
            GroupNameTextBlock.ToolTip = GroupName;

            GroupCountTextBlock.Text = GroupCount;
            GroupCountTextBlock.ToolTip = GroupName;

            GroupImage.Source = ImageSource;

            MenuGrid.Visibility = MenuVisibility;

            // The command, its parameter and the tooltip are copied only when both the menu grid
            // and the menu item were found.
            if (MenuGrid is not null && TreeViewShowMenuItem is not null)
            {
                TreeViewShowMenuItem.Command = TreeViewShowCommand;
                TreeViewShowMenuItem.CommandParameter = TreeViewShowCommandParameter;
                TreeViewShowMenuItem.ToolTip = TreeViewToolTip;
            }


            if (IsHideImage is not null)
            {
                IsHideImage.Source = IsHideImageSource;
            }
        }


        /// <summary>
        /// On enter, the menu becomes Visible at once (0 ms), and its opacity eases to 1.0 over 100
        /// ms.
        /// </summary>
        private void MainGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            if (IsHideImageSource is not null)
            {
                BeginToDisplayMenuAnitmation(TimeSpan.FromMilliseconds(0), Visibility.Visible, TimeSpan.FromMilliseconds(100), 1.0);
            }

        }

        private void MainGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            if (IsHideImageSource is not null)
            {
                // On leave, the opacity reaches 0 at 100 ms and the visibility switches to
                // Collapsed at the same moment. The menu therefore fades out fully before it stops
                // taking space and input.
                BeginToDisplayMenuAnitmation(TimeSpan.FromMilliseconds(100), Visibility.Collapsed, TimeSpan.FromMilliseconds(100), 0);
            }
        }

        /// <summary>
        /// Starts two single-key-frame animations on EditMenu: a discrete one for Visibility and an
        /// easing one for Opacity. BeginAnimation replaces any running animation on the same
        /// property, starting from the current animated value. So if the mouse leaves at opacity
        /// 0.6, the fade-out runs linearly from 0.6 to 0 over 100 ms. Both animations hold their
        /// end value, which overrides any later local value set on EditMenu's Visibility or
        /// Opacity.
        /// </summary>
        private void BeginToDisplayMenuAnitmation(TimeSpan menuVisibilityTime, Visibility menuVisibility, TimeSpan menuOpacityTime, double opacity)
        {
            var objecctKeyFrame = new DiscreteObjectKeyFrame(menuVisibility, KeyTime.FromTimeSpan(menuVisibilityTime));
            var visibilityObjectAnimation = new ObjectAnimationUsingKeyFrames();
            visibilityObjectAnimation.KeyFrames.Add(objecctKeyFrame);

            EditMenu.BeginAnimation(UIElement.VisibilityProperty, visibilityObjectAnimation);

            // With no easing function set, the key frame moves linearly from the value in effect
            // when the animation starts to the target opacity.
            var opacityTimelineFrame = new EasingDoubleKeyFrame(opacity, KeyTime.FromTimeSpan(menuOpacityTime));
            var opacityAnimation = new DoubleAnimationUsingKeyFrames();
            opacityAnimation.KeyFrames.Add(opacityTimelineFrame);

            EditMenu.BeginAnimation(UIElement.OpacityProperty, opacityAnimation);
        }
    }
}

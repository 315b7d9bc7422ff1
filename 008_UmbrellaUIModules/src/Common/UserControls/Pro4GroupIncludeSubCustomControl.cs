/*
 * Shows one group as a templated WPF control with its name, count, image and hidden-state image,
 * plus a hover menu whose items run edit, delete, add-sub-group and tree-view commands. Each value
 * is a dependency property whose change callback copies it into the matching named template part,
 * but only once that part has been found. OnApplyTemplate looks the parts up by name and pushes
 * every current value into them, so values set before the template exists still show. Mouse enter
 * and leave on the main grid animate the menu's visibility and opacity, and CustomMenu discards
 * any exception thrown while its keyboard focus state changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace UmbrellaUIModules.Common.UserControls
{
    /// <summary>
    /// Holds all state in dependency properties and mirrors it by hand into cached template parts
    /// instead of relying on template bindings. The properties are the source of truth. The parts
    /// are only a copy that OnApplyTemplate refreshes.
    /// </summary>
    public class Pro4GroupIncludeSubCustomControl : Control
    {
        // グループ名
        public static readonly DependencyProperty GroupNameProperty = DependencyProperty.Register(
        "GroupName",
        typeof(string), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata("", GroupNameChanged)
        );
        /// <summary>
        /// Feeds three targets: the name text, the name tooltip and the count tooltip.
        /// </summary>
        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }
        /// <summary>
        /// The "as" cast and the null-conditional checks turn the callback into a no-op when the
        /// template has not been applied yet. OnApplyTemplate later copies the value in. The count
        /// block also gets the group name as its tooltip, not the count, so a long name cut off in
        /// either block can still be read on hover.
        /// </summary>
        private static void GroupNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.GroupNameTextBlock != null)
            {
                control.GroupNameTextBlock.Text = control.GroupName;
                control.GroupNameTextBlock.ToolTip = control.GroupName;
            }
            // Part_GroupCountTextBlock用のToolTip
            if (control?.GroupCountTextBlock != null)
            {
                control.GroupCountTextBlock.ToolTip = control.GroupName;
            }
        }

        // グループ件数
        public static readonly DependencyProperty GroupCountProperty = DependencyProperty.Register(
        "GroupCount",
        typeof(string), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata("", GroupCountChanged)
        );
        /// <summary>
        /// Typed as string, so callers format the count themselves. Its default is "", which shows
        /// an empty count.
        /// </summary>
        public string GroupCount
        {
            get { return (string)GetValue(GroupCountProperty); }
            set { SetValue(GroupCountProperty, value); }
        }
        /// <summary>
        /// Writes only the count text. The count block's tooltip is driven by GroupName, not by
        /// this property.
        /// </summary>
        private static void GroupCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.GroupCountTextBlock != null)
            {
                control.GroupCountTextBlock.Text = control.GroupCount;
            }
        }

        // グループ画像
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register(
        "ImageSource",
        typeof(ImageSource), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata(null, ImageSourceChanged)
        );
        /// <summary>
        /// Defaults to null, which leaves the group image empty.
        /// </summary>
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        /// <summary>
        /// Pushes the new image into the Part_GroupImage part when that part exists.
        /// </summary>
        private static void ImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.GroupImage != null)
            {
                control.GroupImage.Source = control.ImageSource;
            }
        }

        // メニューの表示・非表示
        public static readonly DependencyProperty MenuVisibilityProperty = DependencyProperty.Register(
        "MenuVisibility",
        typeof(Visibility), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata(Visibility.Collapsed, MenuVisibilityChanged)
        );
        /// <summary>
        /// Defaults to Collapsed, so the menu area stays hidden until a caller sets it. This drives
        /// Part_MenuGrid, while the hover animation acts on the separate Part_EditMenu part.
        /// </summary>
        public Visibility MenuVisibility
        {
            get { return (Visibility)GetValue(MenuVisibilityProperty); }
            set { SetValue(MenuVisibilityProperty, value); }
        }
        /// <summary>
        /// Copies the value straight onto MenuGrid.Visibility as a local value.
        /// </summary>
        private static void MenuVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.MenuGrid != null)
            {
                control.MenuGrid.Visibility = control.MenuVisibility;
            }
        }

        // 編集メニュー項目のテキスト
        public static readonly DependencyProperty EditableMenuItemTextProperty = DependencyProperty.Register(
        "EditableMenuItemText",
        typeof(string), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata("", EditableMenuItemTextChanged)
        );
        /// <summary>
        /// Becomes the edit item's Header. An empty default gives an item with no caption.
        /// </summary>
        public string EditableMenuItemText
        {
            get { return (string)GetValue(EditableMenuItemTextProperty); }
            set { SetValue(EditableMenuItemTextProperty, value); }
        }
        /// <summary>
        /// Only the Header of EditMenuItem is touched here. The command and parameter have their
        /// own callbacks.
        /// </summary>
        private static void EditableMenuItemTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            // The null check is on EditMenuItem, the part that is written here.
            if (control?.EditMenuItem != null)
            {
                control.EditMenuItem.Header = control.EditableMenuItemText;
            }
        }

        // 編集メニュー項目のコマンド
        public static readonly DependencyProperty EditMenuCommandProperty = DependencyProperty.Register(
        "EditMenuCommand",
        typeof(ICommand), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata(default(ICommand), EditMenuCommandChanged)
        );
        /// <summary>
        /// Set on the edit MenuItem's Command, so WPF's usual command handling on that item
        /// applies, including its CanExecute-driven enabled state.
        /// </summary>
        public ICommand EditMenuCommand
        {
            get { return (ICommand)GetValue(EditMenuCommandProperty); }
            set { SetValue(EditMenuCommandProperty, value); }
        }
        /// <summary>
        /// A null command clears the item's Command as well.
        /// </summary>
        private static void EditMenuCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.EditMenuItem != null)
            {
                control.EditMenuItem.Command = control.EditMenuCommand;
            }
        }

        // 編集メニュー項目のパラメータ
        public static readonly DependencyProperty EditMenuCommandParameterProperty = DependencyProperty.Register(
        "EditMenuCommandParameter",
        typeof(object), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata(default(object), EditMenuCommandParameterChanged)
        );
        /// <summary>
        /// Passed as the edit item's CommandParameter, and also to Execute in ClickEditButton.
        /// </summary>
        public object EditMenuCommandParameter
        {
            get { return GetValue(EditMenuCommandParameterProperty); }
            set { SetValue(EditMenuCommandParameterProperty, value); }
        }
        /// <summary>
        /// Stored separately from the command, so the order in which the two are set does not
        /// matter.
        /// </summary>
        private static void EditMenuCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.EditMenuItem != null)
            {
                control.EditMenuItem.CommandParameter = control.EditMenuCommandParameter;
            }
        }
         
        // 削除メニュー項目のコマンド
        public static readonly DependencyProperty DeleteMenuCommandProperty = DependencyProperty.Register(
        "DeleteMenuCommand",
        typeof(ICommand), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata(default(ICommand), DeleteMenuCommandChanged)
        );
        /// <summary>
        /// Set on the delete MenuItem's Command, and run by ClickDeleteButton.
        /// </summary>
        public ICommand DeleteMenuCommand
        {
            get { return (ICommand)GetValue(DeleteMenuCommandProperty); }
            set { SetValue(DeleteMenuCommandProperty, value); }
        }
        /// <summary>
        /// Does nothing until DeleteMenuItem has been looked up from the template.
        /// </summary>
        private static void DeleteMenuCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.DeleteMenuItem != null)
            {
                control.DeleteMenuItem.Command = control.DeleteMenuCommand;
            }
        }

        // 削除メニュー項目のパラメータ
        public static readonly DependencyProperty DeleteMenuCommandParameterProperty = DependencyProperty.Register(
        "DeleteMenuCommandParameter",
        typeof(object), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata(default(object), DeleteMenuCommandParameterChanged)
        );
        /// <summary>
        /// Handed to the delete command both through the MenuItem and through ClickDeleteButton.
        /// </summary>
        public object DeleteMenuCommandParameter
        {
            get { return GetValue(DeleteMenuCommandParameterProperty); }
            set { SetValue(DeleteMenuCommandParameterProperty, value); }
        }
        /// <summary>
        /// Copies the parameter onto DeleteMenuItem when that part exists.
        /// </summary>
        private static void DeleteMenuCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.DeleteMenuItem != null)
            {
                control.DeleteMenuItem.CommandParameter = control.DeleteMenuCommandParameter;
            }
        }

        // 子グループ追加メニュー項目のテキスト
        public static readonly DependencyProperty AddSubGroupMenuItemTextProperty = DependencyProperty.Register(
        "AddSubGroupMenuItemText",
        typeof(string), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata("", AddSubGroupMenuItemTextChanged)
        );
        /// <summary>
        /// Becomes the Header of the AddSubGroupMenuItem part.
        /// </summary>
        public string AddSubGroupMenuItemText
        {
            get { return (string)GetValue(AddSubGroupMenuItemTextProperty); }
            set { SetValue(AddSubGroupMenuItemTextProperty, value); }
        }
        /// <summary>
        /// AddSubGroupMenuItem is optional in the template. When it is missing this callback and
        /// OnApplyTemplate both skip it.
        /// </summary>
        private static void AddSubGroupMenuItemTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            // The null check is on AddSubGroupMenuItem, the part that is written here.
            if (control?.AddSubGroupMenuItem != null)
            {
                control.AddSubGroupMenuItem.Header = control.AddSubGroupMenuItemText;
            }
        }

        // 子グループ追加メニュー項目のコマンド
        public static readonly DependencyProperty AddSubGroupMenuCommandProperty = DependencyProperty.Register(
        "AddSubGroupMenuCommand",
        typeof(ICommand), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata(default(ICommand), AddSubGroupMenuCommandChanged)
        );
        /// <summary>
        /// Run by the menu item's own command binding and by ClickExportButton.
        /// </summary>
        public ICommand AddSubGroupMenuCommand
        {
            get { return (ICommand)GetValue(AddSubGroupMenuCommandProperty); }
            set { SetValue(AddSubGroupMenuCommandProperty, value); }
        }
        /// <summary>
        /// Copies the command onto AddSubGroupMenuItem when that part exists.
        /// </summary>
        private static void AddSubGroupMenuCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.AddSubGroupMenuItem != null)
            {
                control.AddSubGroupMenuItem.Command = control.AddSubGroupMenuCommand;
            }
        }

        // 子グループ追加メニュー項目のパラメータ
        public static readonly DependencyProperty AddSubGroupMenuCommandParameterProperty = DependencyProperty.Register(
        "AddSubGroupMenuCommandParameter",
        typeof(object), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata(default(object), AddSubGroupMenuCommandParameterChanged)
        );
        /// <summary>
        /// Passed along with AddSubGroupMenuCommand wherever that command is run.
        /// </summary>
        public object AddSubGroupMenuCommandParameter
        {
            get { return GetValue(AddSubGroupMenuCommandParameterProperty); }
            set { SetValue(AddSubGroupMenuCommandParameterProperty, value); }
        }
        /// <summary>
        /// Copies the parameter onto AddSubGroupMenuItem when that part exists.
        /// </summary>
        private static void AddSubGroupMenuCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.AddSubGroupMenuItem != null)
            {
                control.AddSubGroupMenuItem.CommandParameter = control.AddSubGroupMenuCommandParameter;
            }
        }

        // TreeView表示メニューのToolTip属性
        public static readonly DependencyProperty TreeViewToolTipProperty = DependencyProperty.Register(
        "TreeViewToolTip",
        typeof(string), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata("", TreeViewToolTipChanged)
        );
        /// <summary>
        /// The tree-view item gets only a tooltip from here. No property sets its Header, so any
        /// caption comes from the template.
        /// </summary>
        public string TreeViewToolTip
        {
            get { return (string)GetValue(TreeViewToolTipProperty); }
            set { SetValue(TreeViewToolTipProperty, value); }
        }
        /// <summary>
        /// Sets ToolTip on TreeViewShowMenuItem, which is an optional part like the add-sub-group
        /// item.
        /// </summary>
        private static void TreeViewToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.TreeViewShowMenuItem != null)
            {
                control.TreeViewShowMenuItem.ToolTip = control.TreeViewToolTip;
            }
        }

        // TreeView表示メニュー項目のコマンド
        public static readonly DependencyProperty TreeViewShowCommandProperty = DependencyProperty.Register(
        "TreeViewShowCommand",
        typeof(ICommand), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata(default(ICommand), TreeViewShowCommandChanged)
        );
        /// <summary>
        /// Set on the TreeViewShowMenuItem part's Command. No click handler in this class runs it,
        /// so it fires only through the MenuItem itself.
        /// </summary>
        public ICommand TreeViewShowCommand
        {
            get { return (ICommand)GetValue(TreeViewShowCommandProperty); }
            set { SetValue(TreeViewShowCommandProperty, value); }
        }
        /// <summary>
        /// Copies the command onto TreeViewShowMenuItem when that part exists.
        /// </summary>
        private static void TreeViewShowCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.TreeViewShowMenuItem != null)
            {
                control.TreeViewShowMenuItem.Command = control.TreeViewShowCommand;
            }
        }

        // TreeView表示メニュー項目のパラメータ
        public static readonly DependencyProperty TreeViewShowCommandParameterProperty = DependencyProperty.Register(
        "TreeViewShowCommandParameter",
        typeof(object), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata(default(object), TreeViewShowCommandParameterChanged)
        );
        /// <summary>
        /// Copies through to TreeViewShowMenuItem.CommandParameter.
        /// </summary>
        public object TreeViewShowCommandParameter
        {
            get { return GetValue(TreeViewShowCommandParameterProperty); }
            set { SetValue(TreeViewShowCommandParameterProperty, value); }
        }
        /// <summary>
        /// Copies the parameter onto TreeViewShowMenuItem when that part exists.
        /// </summary>
        private static void TreeViewShowCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.TreeViewShowMenuItem != null)
            {
                control.TreeViewShowMenuItem.CommandParameter = control.TreeViewShowCommandParameter;
            }
        }

        // 非表示画像
        public static readonly DependencyProperty IsHideImageSourceProperty = DependencyProperty.Register(
        "IsHideImageSource",
        typeof(ImageSource), typeof(Pro4GroupIncludeSubCustomControl),
        new FrameworkPropertyMetadata(null, IsHideImageSourceChanged)
        );
        /// <summary>
        /// Source for the optional Part_IsHideImage. A null value leaves that image empty.
        /// </summary>
        public ImageSource IsHideImageSource
        {
            get { return (ImageSource)GetValue(IsHideImageSourceProperty); }
            set { SetValue(IsHideImageSourceProperty, value); }
        }
        /// <summary>
        /// Copies the new image into IsHideImage when that part exists.
        /// </summary>
        private static void IsHideImageSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as Pro4GroupIncludeSubCustomControl;

            if (control?.IsHideImage != null)
            {
                control.IsHideImage.Source = control.IsHideImageSource;
            }
        }

        /// <summary>
        /// Points the default style lookup at this type, so the template that supplies all named
        /// parts comes from the style keyed to Pro4GroupIncludeSubCustomControl.
        /// </summary>
        static Pro4GroupIncludeSubCustomControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Pro4GroupIncludeSubCustomControl), new FrameworkPropertyMetadata(typeof(Pro4GroupIncludeSubCustomControl)));
        }

        /// <summary>
        /// Cached template parts. They are null until OnApplyTemplate runs, and null again after it
        /// if a name is missing or has the wrong type. Every change callback checks its part before
        /// writing to it.
        /// </summary>
        private Grid MainGrid;
        private MenuItem EditMenuItem;
        private MenuItem DeleteMenuItem;
        private MenuItem AddSubGroupMenuItem;
        private TextBlock GroupNameTextBlock;
        private System.Windows.Controls.TextBlock GroupCountTextBlock;
        private System.Windows.Controls.Image GroupImage;
        private System.Windows.Controls.Grid MenuGrid;
        private Menu EditMenu;
        private System.Windows.Controls.MenuItem TreeViewShowMenuItem;
        private System.Windows.Controls.Image IsHideImage;

        /// <summary>
        /// Menu項目クリック時
        /// </summary>
        private void ClickEditButton(object sender, System.Windows.RoutedEventArgs e)
        {
            // Executes directly without asking CanExecute. The null-conditional makes an unset
            // command a no-op.
            this.EditMenuCommand?.Execute(this.EditMenuCommandParameter);
        }
        /// <summary>
        /// Menu項目クリック時
        /// </summary>
        private void ClickDeleteButton(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs the delete command with its own parameter. An unset command does nothing.
            this.DeleteMenuCommand?.Execute(this.DeleteMenuCommandParameter);
        }
        /// <summary>
        /// Menu項目クリック時
        /// </summary>
        private void ClickExportButton(object sender, System.Windows.RoutedEventArgs e)
        {
            // Despite its name, this handler runs the add-sub-group command with that command's
            // parameter.
            this.AddSubGroupMenuCommand?.Execute(this.AddSubGroupMenuCommandParameter);
        }
        /// <summary>
        /// テンプレートを適用
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Calls the base first, then detaches the handlers from the old grid before the field
            // is overwritten. Otherwise a re-applied template would leave this control subscribed
            // to a grid that is no longer shown.
            base.OnApplyTemplate();

            //テンプレートが変更されるのを見越して、前のイベントハンドラの解除をしておく
            if (this.MainGrid != null)
            {
                //イベントハンドラを解除
                this.MainGrid.MouseEnter -= this.MainGrid_MouseEnter;
                this.MainGrid.MouseLeave -= this.MainGrid_MouseLeave;
            }

            // Each lookup uses "as", so a missing part or one of another type yields null rather
            // than throwing.
            this.EditMenuItem = this.GetTemplateChild("EditMenuItem") as MenuItem;
            this.DeleteMenuItem = this.GetTemplateChild("DeleteMenuItem") as MenuItem;
            this.AddSubGroupMenuItem = this.GetTemplateChild("AddSubGroupMenuItem") as MenuItem;
            this.GroupNameTextBlock = this.GetTemplateChild("Part_GroupNameTextBlock") as TextBlock;
            this.GroupCountTextBlock = this.GetTemplateChild("Part_GroupCountTextBlock") as System.Windows.Controls.TextBlock;
            this.GroupImage = this.GetTemplateChild("Part_GroupImage") as System.Windows.Controls.Image;
            this.MenuGrid = this.GetTemplateChild("Part_MenuGrid") as System.Windows.Controls.Grid;
            this.EditMenuItem = this.GetTemplateChild("EditMenuItem") as MenuItem;
            this.MainGrid = this.GetTemplateChild("Part_MainGrid") as Grid;
            // The Part_EditMenu part must be a CustomMenu. A plain Menu under that name comes back
            // null, and the hover animation then has no target.
            this.EditMenu = this.GetTemplateChild("Part_EditMenu") as CustomMenu;

            this.TreeViewShowMenuItem = this.GetTemplateChild("TreeViewShowMenuItem") as System.Windows.Controls.MenuItem;
            this.IsHideImage = this.GetTemplateChild("Part_IsHideImage") as System.Windows.Controls.Image;


            // Subscribes on the new grid. Together with the earlier unsubscribe, this keeps
            // exactly one handler pair per template application.
            this.MainGrid.MouseEnter += this.MainGrid_MouseEnter;
            this.MainGrid.MouseLeave += this.MainGrid_MouseLeave;

            // Change callbacks that fired before the parts existed did nothing, so every current
            // value is copied in here. These first parts are written without null checks and so
            // must exist in the template. A worked case: GroupName "Sales" set in XAML before load
            // shows up only through this line.
            this.GroupNameTextBlock.Text = GroupName;
            this.GroupNameTextBlock.ToolTip = GroupName;
            this.GroupCountTextBlock.Text = GroupCount;
            this.GroupCountTextBlock.ToolTip = GroupName;
            this.GroupImage.Source = ImageSource;
            this.MenuGrid.Visibility = MenuVisibility;
            this.EditMenuItem.Header = EditableMenuItemText;
            this.EditMenuItem.Command = EditMenuCommand;
            this.EditMenuItem.CommandParameter = EditMenuCommandParameter;
            this.DeleteMenuItem.Command = DeleteMenuCommand;
            this.DeleteMenuItem.CommandParameter = DeleteMenuCommandParameter;
            // The add-sub-group and tree-view items are filled only when both MenuGrid and the
            // item itself were found. When either is missing, the later change callbacks still
            // write to whichever item exists.
            if (this.MenuGrid != null)
            {
                if (this.AddSubGroupMenuItem != null)
                {
                    this.AddSubGroupMenuItem.Header = AddSubGroupMenuItemText;
                    this.AddSubGroupMenuItem.Command = this.AddSubGroupMenuCommand;
                    this.AddSubGroupMenuItem.CommandParameter = this.AddSubGroupMenuCommandParameter;
                }

                if (this.TreeViewShowMenuItem != null)
                {
                    this.TreeViewShowMenuItem.Command = this.TreeViewShowCommand;
                    this.TreeViewShowMenuItem.CommandParameter = this.TreeViewShowCommandParameter;
                    this.TreeViewShowMenuItem.ToolTip = this.TreeViewToolTip;
                }
            }
            // The hidden-state image is optional and is filled only when present.
            if (this.IsHideImage != null)
            {
                this.IsHideImage.Source = this.IsHideImageSource;
            }
        }

        /// <summary>
        /// Gridにマウスが入った時の処理
        /// </summary>
        /// <param name="sender">
        /// MainGrid
        /// </param>
        private void MainGrid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Makes the menu visible at 0 ms, then moves its opacity to 1 over 100 ms, so it
            // appears at once and fades in.
            BeginToDisplayMenuAnitmation(TimeSpan.FromMilliseconds(0.0), Visibility.Visible, TimeSpan.FromMilliseconds(100.0), 1);
        }
        /// <summary>
        /// Gridからマウスが外れた時の処理
        /// </summary>
        /// <param name="sender">
        /// MainGrid
        /// </param>
        private void MainGrid_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Fades the opacity to 0 over 100 ms and switches to Collapsed at 100 ms. The menu is
            // therefore hidden only after the fade ends and is no longer hit-testable. If it were
            // collapsed at 0 ms, the fade-out would never be seen.
            BeginToDisplayMenuAnitmation(TimeSpan.FromMilliseconds(100.0), Visibility.Collapsed, TimeSpan.FromMilliseconds(100.0), 0.0);
        }

        /// <summary>
        /// Menuの表示を切り替える処理
        /// </summary>
        /// <param name="menuVisibilityTime">
        /// Menuを切り替える時間
        /// </param>
        /// <param name="menuVisibility">
        /// Menuを切り替えるパラメータ
        /// </param>
        /// <param name="menuOpacityTime">
        /// Menuの透明度を切り替える時間
        /// </param>
        /// <param name="opacity">
        /// Menuの透明度
        /// </param>
        void BeginToDisplayMenuAnitmation(TimeSpan menuVisibilityTime, Visibility menuVisibility, TimeSpan menuOpacityTime, double opacity)
        {
            //Menu表示を切り替える時間を作成
            var vKeyFrame = new DiscreteObjectKeyFrame(menuVisibility, KeyTime.FromTimeSpan(menuVisibilityTime));

            //表示のアニメーションを作成
            var vObjectTimeLine = new ObjectAnimationUsingKeyFrames();
            // A discrete keyframe jumps to the value at its key time with no interpolation.
            // Because the animation holds its final value, the animated Visibility overrides any
            // local Visibility on EditMenu until a new animation replaces it.
            vObjectTimeLine.KeyFrames.Add(vKeyFrame);

            //MenuにObjectTimeLineを追加
            EditMenu.BeginAnimation(Control.VisibilityProperty, vObjectTimeLine);

            //Menu透明度変更時間を作成
            var vDoubleKeyFraume = new EasingDoubleKeyFrame(opacity, KeyTime.FromTimeSpan(menuOpacityTime));

            //透明度変更のアニメーションを作成
            var vDoublesTimeLine = new DoubleAnimationUsingKeyFrames();
            // With one keyframe and no easing function, opacity moves linearly from its current
            // animated value, because BeginAnimation replaces the running animation from a
            // snapshot. A worked case: leaving 50 ms into a fade-in starts from about 0.5 and
            // reaches 0 at 100 ms, with no jump back to 1.
            vDoublesTimeLine.KeyFrames.Add(vDoubleKeyFraume);

            //MenuにDoubleTimeLineを追加
            EditMenu.BeginAnimation(Control.OpacityProperty, vDoublesTimeLine);

        }
    }

    /// <summary>
    /// A Menu used as the Part_EditMenu template part, so the hover animation can target it.
    /// </summary>
    public class CustomMenu : Menu
    {
        /// <summary>
        /// IsKeyboardFocusWithinチェンジ時の処理
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // Any exception thrown by the base Menu's focus-within handling is caught and
            // discarded. Focus changes inside this menu therefore never propagate an exception out
            // of this override.
            try
            {
                base.OnIsKeyboardFocusWithinChanged(e);
            }
            catch { }
        }
    }

}

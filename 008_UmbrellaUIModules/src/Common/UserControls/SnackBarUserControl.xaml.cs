/*
 * Shows a snackbar notification whose visibility is driven by the IsActive dependency property:
 * Show and Close set it, the close button calls Close, and each change of IsActive looks up a
 * storyboard resource and begins either the display or the close animation. Show can take a
 * duration, after which a delayed continuation on the caller's synchronization context sets
 * IsActive back to false. ShowIndicator toggles LoadingArc, NotificationType picks light or dark
 * button styles, and the remaining properties carry the title, the text, and the visibility, text
 * and command of three optional buttons and the close button. Most properties bind two-way, so a
 * bound source sees IsActive drop when the snackbar closes itself.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace UmbrellaUIModules.Common.UserControls
{
    /// <summary>
    /// SnackBarUserControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SnackBarUserControl : UserControl
    {
        /// <summary>
        /// Property-changed callbacks do not run for a property's default value, so the constructor
        /// applies IsActive and ShowIndicator itself; with both defaults false the control starts
        /// collapsed with LoadingArc hidden.
        /// </summary>
        public SnackBarUserControl()
        {
            InitializeComponent();
            //初期化コマンド
            Visibility = IsActive ? Visibility.Visible : Visibility.Collapsed;
            // This must follow InitializeComponent, because LoadingArc only exists once the XAML
            // has been loaded.
            LoadingArc.Visibility = ShowIndicator ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Setting IsActive to true begins the display animation only if it was false, so calling
        /// Show while already shown changes nothing visible. With a duration such as
        /// TimeSpan.FromSeconds(3), IsActive is reset three seconds later. Each call starts its own
        /// timer and none is cancelled, so a timer from an earlier Show can hide a snackbar shown
        /// again meanwhile, and Close does not stop a pending timer.
        /// </summary>
        public void Show(TimeSpan? showDuration = null)
        {
            this.IsActive = true;
            if (showDuration != null)
            {
                // FromCurrentSynchronizationContext runs the continuation on the calling thread's
                // context, which the dependency property setter needs; it throws
                // InvalidOperationException when there is no current context, so Show with a
                // duration has to be called from the UI thread.
                Task.Delay(showDuration.Value).ContinueWith((_) => IsActive = false, TaskScheduler.FromCurrentSynchronizationContext());
            }
        }

        /// <summary>
        /// Sets IsActive to false; the close storyboard runs only if the snackbar was active.
        /// </summary>
        public void Close()
        {
            this.IsActive = false;
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        /// <summary>
        /// Defaults to false and binds two-way by default, so a binding on IsActive receives the
        /// false written by Close, the close button or the Show timer without declaring
        /// Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(nameof(IsActive), typeof(bool), typeof(SnackBarUserControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsActiveChanged));
        /// <summary>
        /// WPF calls this only when the value actually changes, so setting IsActive to true twice
        /// begins the display storyboard once; true selects DisplayStoryboard and false selects
        /// CloseStoryboard.
        /// </summary>
        private static void OnIsActiveChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is SnackBarUserControl ctrl))
            {
                return;
            }

            var AnimationName = (bool)e.NewValue ? DisplayStoryboadName : CloseStoryboadName;
            StartAnimation(ctrl, AnimationName);

        }

        public bool ShowIndicator
        {
            get => (bool)GetValue(ShowIndicatorProperty);
            set => SetValue(ShowIndicatorProperty, value);
        }
        public static readonly DependencyProperty ShowIndicatorProperty = DependencyProperty.Register(nameof(ShowIndicator), typeof(bool), typeof(SnackBarUserControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnShowIndicatorChanged));
        /// <summary>
        /// Keeps LoadingArc in step with later changes of ShowIndicator; the initial state comes
        /// from the constructor.
        /// </summary>
        private static void OnShowIndicatorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (!(obj is SnackBarUserControl ctrl))
            {
                return;
            }
            ctrl.LoadingArc.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(nameof(Title), typeof(string), typeof(SnackBarUserControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(SnackBarUserControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Registered without the two-way option and with the default Normal, so the callback fires
        /// only after NotificationType is changed; a snackbar never given another type keeps
        /// whatever styles its buttons already had.
        /// </summary>
        public static readonly DependencyProperty NotificationTypeProperty = DependencyProperty.Register(nameof(NotificationType), typeof(NotificationType), typeof(SnackBarUserControl), new FrameworkPropertyMetadata(NotificationType.Normal, OnNotificationTypeChanged));
        private static void OnNotificationTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is SnackBarUserControl ctrl))
            {
                return;
            }
            ctrl.SetButtonsStyle();
        }
        /// <summary>
        /// Error selects IconButtonStyle and TranslucentButtonStyle, every other type the ForDark
        /// variants. TryFindResource returns null when the key is absent, in which case the is
        /// check fails and that group of buttons keeps its current style.
        /// </summary>
        private void SetButtonsStyle()
        {
            if (TryFindResource(NotificationType == NotificationType.Error ? "IconButtonStyle" : "IconButtonForDarkStyle") is Style closeButtonStyle)
            {
                CloseButton.Style = closeButtonStyle;
            }

            if (TryFindResource(NotificationType == NotificationType.Error ? "TranslucentButtonStyle" : "TranslucentButtonForDarkStyle") is Style buttonStyle)
            {
                // One style instance is shared by LeftButton, CenterButton and RightButton; the
                // close button has its own lookup above.
                new List<Button> { LeftButton, CenterButton, RightButton }.ForEach(b => b.Style = buttonStyle);
            }
        }
        public NotificationType NotificationType
        {
            get => (NotificationType)GetValue(NotificationTypeProperty);
            set => SetValue(NotificationTypeProperty, value);
        }


        /// <summary>
        /// The left, center and right buttons each have a visibility, a text and a command;
        /// visibility defaults to Collapsed, so a snackbar shows no action buttons unless one is
        /// made visible, and text defaults to an empty string.
        /// </summary>
        public Visibility VisibilityRightButton
        {
            get => (Visibility)GetValue(VisibilityRightButtonProperty);
            set => SetValue(VisibilityRightButtonProperty, value);
        }
        public static readonly DependencyProperty VisibilityRightButtonProperty = DependencyProperty.Register(nameof(VisibilityRightButton), typeof(Visibility), typeof(SnackBarUserControl), new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Only the right button has an enable flag, and it defaults to true.
        /// </summary>
        public static readonly DependencyProperty EnableRightButtonProperty = DependencyProperty.Register(nameof(EnableRightButton), typeof(bool), typeof(SnackBarUserControl), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public bool EnableRightButton
        {
            get => (bool)GetValue(EnableRightButtonProperty);
            set => SetValue(EnableRightButtonProperty, value);
        }
        public static readonly DependencyProperty ContentTextRightButtonProperty = DependencyProperty.Register(nameof(ContentTextRightButton), typeof(string), typeof(SnackBarUserControl), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public string ContentTextRightButton
        {
            get => (string)GetValue(ContentTextRightButtonProperty);
            set => SetValue(ContentTextRightButtonProperty, value);
        }
        /// <summary>
        /// Command properties are registered without metadata, so they default to null and do not
        /// bind two-way by default.
        /// </summary>
        public static readonly DependencyProperty CommandRightButtonProperty = DependencyProperty.Register(nameof(CommandRightButton), typeof(ICommand), typeof(SnackBarUserControl));

        public ICommand CommandRightButton
        {
            get => (ICommand)GetValue(CommandRightButtonProperty);
            set => SetValue(CommandRightButtonProperty, value);
        }

        public Visibility VisibilityCenterButton
        {
            get => (Visibility)GetValue(VisibilityCenterButtonProperty);
            set => SetValue(VisibilityCenterButtonProperty, value);
        }
        public static readonly DependencyProperty VisibilityCenterButtonProperty = DependencyProperty.Register(nameof(VisibilityCenterButton), typeof(Visibility), typeof(SnackBarUserControl), new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        public string ContentTextCenterButton
        {
            get => (string)GetValue(ContentTextCenterButtonProperty);
            set => SetValue(ContentTextCenterButtonProperty, value);
        }
        public static readonly DependencyProperty ContentTextCenterButtonProperty = DependencyProperty.Register(nameof(ContentTextCenterButton), typeof(string), typeof(SnackBarUserControl), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        public ICommand CommandCenterButton
        {
            get => (ICommand)GetValue(CommandCenterButtonProperty);
            set => SetValue(CommandCenterButtonProperty, value);
        }
        public static readonly DependencyProperty CommandCenterButtonProperty = DependencyProperty.Register(nameof(CommandCenterButton), typeof(ICommand), typeof(SnackBarUserControl));

        public Visibility VisibilityLeftButton
        {
            get => (Visibility)GetValue(VisibilityLeftButtonProperty);
            set => SetValue(VisibilityLeftButtonProperty, value);
        }
        public static readonly DependencyProperty VisibilityLeftButtonProperty = DependencyProperty.Register(nameof(VisibilityLeftButton), typeof(Visibility), typeof(SnackBarUserControl), new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        public string ContentTextLeftButton
        {
            get => (string)GetValue(ContentTextLeftButtonProperty);
            set => SetValue(ContentTextLeftButtonProperty, value);
        }

        public static readonly DependencyProperty ContentTextLeftButtonProperty = DependencyProperty.Register(nameof(ContentTextLeftButton), typeof(string), typeof(SnackBarUserControl), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));


        public ICommand CommandLeftButton
        {
            get => (ICommand)GetValue(CommandLeftButtonProperty);
            set => SetValue(CommandLeftButtonProperty, value);
        }
        public static readonly DependencyProperty CommandLeftButtonProperty = DependencyProperty.Register(nameof(CommandLeftButton), typeof(ICommand), typeof(SnackBarUserControl));

        public Visibility VisibilityCloseButton
        {
            get => (Visibility)GetValue(VisibilityCloseButtonProperty);
            set => SetValue(VisibilityCloseButtonProperty, value);
        }
        /// <summary>
        /// Unlike the action buttons, the close button is visible by default.
        /// </summary>
        public static readonly DependencyProperty VisibilityCloseButtonProperty = DependencyProperty.Register(nameof(VisibilityCloseButton), typeof(Visibility), typeof(SnackBarUserControl), new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Routes the close button through Close so it follows the same IsActive path, including
        /// the close animation and the update of a two-way bound source.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// FindResource searches this control's resources and those of its ancestors and throws
        /// ResourceReferenceKeyNotFoundException when the key is missing, so the is check only
        /// skips a resource of another type.
        /// </summary>
        private static void StartAnimation(SnackBarUserControl ctrl, string animationName)
        {
            if (!(ctrl.FindResource(animationName) is System.Windows.Media.Animation.Storyboard storyBoard))
            {
                return;
            }
            storyBoard.Begin();
        }

        private static void StopAnimation(SnackBarUserControl ctrl, string animationName)
        {
            if (!(ctrl.FindResource(animationName) is System.Windows.Media.Animation.Storyboard storyBoard))
            {
                return;
            }
            storyBoard.Stop();
        }
        #region 定数
        /// <summary>
        /// Resource keys of the two storyboards begun by OnIsActiveChanged; renaming either
        /// storyboard resource requires changing these strings.
        /// </summary>
        private static string DisplayStoryboadName
        {
            get => "DisplayStoryboard";
        }
        private static string CloseStoryboadName
        {
            get => "CloseStoryboard";
        }
        #endregion
    }
}

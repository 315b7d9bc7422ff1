/*
 * Code-behind for a toolbar button user control with an icon, a caption under it and an optional
 * arrow. Its dependency properties Text, Source, Command and VisibilityArrow let XAML set or bind
 * them. A click on the inner button is raised again as the control's own bubbling Click routed
 * event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MassDeploymentTool.Views.UserControls
{
    /// <summary>
    /// ToolbarButton.xaml の相互作用ロジック
    /// </summary>
    public partial class ToolbarButton : UserControl
    {
        /// <summary>
        /// アイコンの下に表示する文字列のDependencyPropertyを表します。
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(
                "Text",
                typeof(string),
                typeof(ToolbarButton));
        /// <summary>
        /// アイコンのソースのDependencyPropertyを表します。
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(
                "Source",
                typeof(System.Uri),
                typeof(ToolbarButton));
#pragma warning disable S2339 // Public constant members should not be used
        /// <summary>
        /// ボタンをクリックしたときに発生するRountedEventのIdentifierを表します。
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent(
                "Click",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(ToolbarButton));
#pragma warning restore S2339 // Public constant members should not be used

        /// <summary>
        /// コマンドのDependencyPropertyを表します。
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register(
                "Command",
                typeof(ICommand),
                typeof(ToolbarButton));

        /// <summary>
        /// ToolbarButtonクラスを初期化します。
        /// </summary>
        public ToolbarButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// アイコンの下に表示する文字列を取得または設定します。
        /// </summary>
        public string Text
        {
            // The wrapper only calls GetValue and SetValue, because bindings and XAML set the
            // value through the dependency property and bypass this accessor, so extra logic here
            // would not run for them. Text, Source and Command are registered without metadata, so
            // they default to null.
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// アイコンのソースを取得または設定します。
        /// </summary>
        public System.Uri Source
        {
            get { return (System.Uri)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// コマンドを取得または設定します。
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// ボタンをクリックしたときに発生します。
        /// </summary>
        public event RoutedEventHandler Click
        {
            // AddHandler stores handlers in WPF's routed-event store, so ancestors listening for
            // ToolbarButton.Click also receive it as it bubbles up.
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// ボタンをクリックしたときに発生するRoutedEventを発行します。
        /// </summary>
        private void RaiseClickEvent()
        {
            // RaiseEvent sets the args' Source to this control when none is given, so handlers see
            // the ToolbarButton, not the inner button.
            var newEventArgs = new RoutedEventArgs(ClickEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// 矢印の表示状態のDependencyPropertyを表します。
        /// </summary>
        public static readonly DependencyProperty VisibilityArrowProperty =
            DependencyProperty.Register(
                "VisibilityArrow",
                typeof(Visibility),
                typeof(ToolbarButton),
                new PropertyMetadata(Visibility.Collapsed));

        /// <summary>
        /// 矢印の表示状態を取得または設定します。
        /// </summary>
        public Visibility VisibilityArrow
        {
            // Defaults to Collapsed through the registered metadata, so the arrow stays hidden
            // unless set.
            get { return (Visibility)GetValue(VisibilityArrowProperty); }
            set { SetValue(VisibilityArrowProperty, value); }
        }
        #region EventHandlers

        #region button Events
        /// <summary>
        /// ボタンをクリックしたときのイベントハンドラです。
        /// </summary>
        /// <param name="sender">イベント発生源です。</param>
        /// <param name="e">イベントデータです。</param>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            // The inner button's Click is not marked handled, so it also keeps bubbling as a
            // Button.Click event alongside this control's Click.
            RaiseClickEvent();
        }
        #endregion
        #endregion
    }
}

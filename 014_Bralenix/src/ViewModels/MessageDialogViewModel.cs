/*
 * Prepares an Error, Warning or Info message dialog. It fills the title, message and button
 * captions, falling back to the shared OK and Cancel resource strings. It then chooses an icon
 * path and a Visibility from the message type. Both commands forward to the given
 * MessageDialogService, which handles the button results.
 */
using Bralenix.Services;
using Reactive.Bindings;
using System.Windows;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// メッセージダイアログのViewModel
    /// </summary>
    public class MessageDialogViewModel : Livet.ViewModel
    {
		// Dialogのメッセージ種類
        public enum MessageType
        {
            Error,
            Warning,
            Info,
        }

        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();
        public ReactiveProperty<string> Title { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> Icon { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> Message { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<Visibility> IsVisible { get; } = new ReactiveProperty<Visibility>();
        public ReactiveProperty<string> OkButtonText { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> CloseButtonText { get; } = new ReactiveProperty<string>();

        /// <summary>
        /// Dialogの初期化
        /// </summary>
        /// <param name="messageDialogService">MessageDialogService</param>
        /// <param name="title">タイトル文字</param>
        /// <param name="message">メッセージ</param>
        /// <param name="messageType">Dialogのメッセージ種類</param>
        /// <param name="okButtonText">OKボタン文字</param>
        /// <param name="closeButtonText">キャンセルボタン文字</param>
        public MessageDialogViewModel(MessageDialogService messageDialogService,
            string title,
            string message,
            MessageType messageType = MessageType.Error,
            string okButtonText = null, string closeButtonText = null)
        {
            // The dialogService local is dereferenced when the commands are wired below, so a null
            // service throws in the constructor.
            MessageDialogService dialogService = messageDialogService;

            Title.Value = title;
            Message.Value = message;
            // Only null falls back to the resource text, so an empty string passed by the caller
            // gives an empty caption.
            OkButtonText.Value = okButtonText ?? Bralenix.Properties.Resources.Common_Button_OK;
            CloseButtonText.Value = closeButtonText ?? Bralenix.Properties.Resources.Common_Button_Cancel;

            // アイコン画像と、ボタンの表示、非表示を設定
            switch (messageType)
            {
                // エラーメッセージ
                case MessageType.Error:
                    Icon.Value = @"/UIModules;component/Resources/Images/AlertWindow_caution.png";
                    // Only Warning sets Visibility.Visible. Error and Info collapse whatever the
                    // view binds to IsVisible.
                    IsVisible.Value = Visibility.Collapsed;
                    break;
                // 警告メッセージ
                case MessageType.Warning:
                    Icon.Value = @"/UIModules;component/Resources/Images/AlertWindow_confirm.png";
                    IsVisible.Value = Visibility.Visible;
                    break;
                // 情報メッセージ
                case MessageType.Info:
                    Icon.Value = @"/UIModules;component/Resources/Images/AlertWindow_info.png";
                    IsVisible.Value = Visibility.Collapsed;
                    break;
                // An unlisted type leaves Icon null and IsVisible at default(Visibility), which is
                // Visible.
                default:
                    break;
            }

			// Okボタンが押されたらOnButtonOkを実行する
            OkCommand.Subscribe(dialogService.OnButtonOk);

			// Cancelボタンが押されたらOnButtonCancelを実行する
            CloseCommand.Subscribe(dialogService.OnButtonCancel);
        }
    }
}

/*
 * Image control that shows one of the standard system icons, chosen by its Icon property. The
 * icon's handle is converted to a BitmapSource and assigned to Source, once in the constructor and
 * again each time Icon changes.
 */
using System.Windows;
using System.Windows.Media.Imaging;

namespace SettingFileEditor.Views.UserControls
{
    public class SystemIconImage : System.Windows.Controls.Image
    {
        //
        // 概要:
        //     依存関係プロパティを識別します。
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(SystemIconType), typeof(SystemIconImage), new FrameworkPropertyMetadata(SystemIconType.Information, OnIconChanged));

        /// <summary>
        /// アイコンの種類
        /// </summary>
        public SystemIconType Icon
        {
            get { return (SystemIconType)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        /// <summary>
        /// The constructor draws the default Information icon itself, because a dependency
        /// property's default value never raises the change callback.
        /// </summary>
        public SystemIconImage()
        {
            // アイコンを取得してBitmapSourceにして保持する
            this.RenewIcon();
        }

        /// <summary>
        /// アイコンの取得
        /// </summary>
        private void RenewIcon()
        {
            // The system icons are shared instances, so they are not disposed here.
            var icon = SystemIconImage.GetIcon(this.Icon);
            {
                // An unlisted enum value gives null, so the previous Source is kept rather than
                // cleared.
                if (icon == null)
                {
                    return;
                }
                // Int32Rect.Empty converts the whole icon, and FromEmptyOptions keeps its native
                // size.
                this.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                    icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
        }

        /// <summary>
        /// アイコンを取得する
        /// </summary>
        /// <param name="icon"></param>
        /// <returns></returns>
        private static System.Drawing.Icon GetIcon(SystemIconType icon)
        {
            switch (icon)
            {
                case SystemIconType.Information:
                    return System.Drawing.SystemIcons.Information;
                case SystemIconType.Error:
                    return System.Drawing.SystemIcons.Error;
                case SystemIconType.Warning:
                    return System.Drawing.SystemIcons.Warning;
                case SystemIconType.Question:
                    return System.Drawing.SystemIcons.Question;
                default:
                    return null;
            }

        }

        /// <summary>
        /// アイコンを取得して書き換える
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="e"></param>
        private static void OnIconChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Redraws only for SystemIconImage senders. e.NewValue is not read because RenewIcon
            // reads the current Icon itself.
            if (obj is SystemIconImage iconImage)
            {
                iconImage.RenewIcon();
            }
        }
    }
}

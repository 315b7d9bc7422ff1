/*
 * Modal save prompt with three outcomes reported through SelectedStatus: "Save", "NoSave" or
 * "Cancel". Every button sets DialogResult to true, so only SelectedStatus distinguishes them. The
 * constructor first shows a two-line message joined by CRLF, and a non-empty file path then
 * replaces it with a resource message naming the file.
 */
using System.IO;
using System.Windows;

namespace SettingFileEditor.Views
{
    /// <summary>
    /// SaveApplyCheckDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SaveApplyCheckDialog
    {
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            UmbrellaUIModules.Views.Helper.IconHelper.RemoveIcon(this);
        }
        public string SelectedStatus { get; private set; }

        public SaveApplyCheckDialog(string currentBcuFilePath = null)
        {
            InitializeComponent();
            // Remains "Cancel" when the dialog closes without a button press.
            SelectedStatus = "Cancel";

            // upper/SaveCheckDialog.xaml.cs と異なる処理
            this.MessageContent.Message = SettingFileEditor.Properties.Resources.EDITOR_SAVE_CHECK_TO_FILE_MESSAGE
                + "\r\n" + SettingFileEditor.Properties.Resources.EDITOR_SAVE_CHECK_DETAIL_MESSAGE;

            if (!string.IsNullOrEmpty(currentBcuFilePath))
            {
                // This overwrites the two-line message set just above rather than adding to it.
                DisplayBcuFileName(currentBcuFilePath);
            }
        }

        /// <summary>
        /// 現在編集もしくはインポートしているbcuファイルのファイル名を2行目のメッセージに挿入する
        /// </summary>
        /// <param name="currentFilePath">現在編集もしくはインポートしているbcuファイルのパス</param>
        private void DisplayBcuFileName(string currentFilePath)
        {
            try
            {
                // If GetFileName throws, the catch keeps the message already shown, which here is
                // the two-line one.
                string currentFileName = Path.GetFileName(currentFilePath);
                string replaceText = SettingFileEditor.Properties.Resources.EDITOR_SAVE_CHECK_MESSAGE2
                    .Replace("*.json", currentFileName);
                this.MessageContent.Message = replaceText;

            }
            catch
            {
                // デフォルトのメッセージが表示される
            }
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWindow("Save");
        }

        private void NoSaveButton_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWindow("NoSave");
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.CloseWindow("Cancel");
        }

        private void CloseWindow(string status)
        {
            this.SelectedStatus = status;
            this.DialogResult = true;
            this.Close();
            // Focus returns to the owner after closing, which needs Owner to be set before
            // ShowDialog.
            this.Owner.Activate();
        }
    }
}

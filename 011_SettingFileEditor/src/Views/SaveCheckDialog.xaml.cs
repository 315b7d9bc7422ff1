/*
 * Modal save prompt that reports "Save", "NoSave" or "Cancel" through SelectedStatus. Callers must
 * read that property because every button sets DialogResult to true. Given a non-empty file path,
 * the constructor replaces the shown message with a resource text that has the file name in place
 * of "*.json".
 */
using System.IO;
using System.Windows;

namespace SettingFileEditor.Views
{
    /// <summary>
    /// SaveCheckDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SaveCheckDialog
    {
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            UmbrellaUIModules.Views.Helper.IconHelper.RemoveIcon(this);
        }
        public string SelectedStatus { get; private set; }

        public SaveCheckDialog(string currentBcuFilePath = null)
        {
            InitializeComponent();
            // Left as "Cancel" if the window is closed from the title bar or otherwise without a
            // button.
            SelectedStatus = "Cancel";

            if (!string.IsNullOrEmpty(currentBcuFilePath))
            {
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
                // For "dir\b.bcu" the name is "b.bcu". A path that GetFileName rejects throws, and
                // the catch leaves the message unchanged.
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
            // Needs Owner to be set, since the owner is activated after Close to hand focus back.
            this.Owner.Activate();
        }
    }
}

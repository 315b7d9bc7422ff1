/*
 * Shows license text: when the rich text box loads, RTF content from OssFileReader replaces the
 * box's whole document, and the OK button closes the window.
 */
using System.IO;
using System.Windows;

using UmbrellaUIModules.Views.Helper;

namespace SettingFileEditor.Views
{
    /// <summary>
    /// LicenseWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class LicenseWindow
    {
        public LicenseWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            IconHelper.RemoveIcon(this);
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(this is null))
            {
                this.Close();
            }
        }

        /// <summary>
        /// Rtfファイルを読み込んで展開する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OssTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            using (MemoryStream memoryStream = Umbrella.Common.Util.OssFileReader.GetMemoryStream())
            {
                // Rewinding makes Load read the whole stream, whatever position it was handed back
                // with.
                memoryStream.Position = 0L;
                // Selecting everything first makes the Rtf load replace the entire existing
                // document rather than insert at the caret.
                this.OssTextBox.SelectAll();
                this.OssTextBox.Selection.Load(memoryStream, DataFormats.Rtf);
                // Collapses the selection to the document start so the loaded text is not left
                // highlighted.
                this.OssTextBox.Selection.Select(this.OssTextBox.CaretPosition.DocumentStart, this.OssTextBox.CaretPosition.DocumentStart);
            }
        }
    }
}

/*
 * Shows the open-source license text, read as RTF from a memory stream into a WPF RichTextBox when
 * the box loads. The window closes on OK and removes its title-bar icon.
 */
using System.Windows;
using System.Windows.Controls;
using UmbrellaUIModules.Views.Helper;
using Umbrella.Common.Util;

namespace MassDeploymentTool.Views
{
    public partial class LicenseWindow : Window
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
            if (this == null) { return; }
            this.Close();
        }

        private void OssTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // The using block disposes the stream once the RTF has been loaded; its position is
            // rewound so loading reads from the first byte.
            using (var ms = OssFileReader.GetMemoryStream())
            {
                //初期化
                ms.Position = 0;
                // Selecting everything first makes Selection.Load replace the whole document.
                // Afterwards the caret is collapsed back to the document start.
                OssTextBox.SelectAll();

                //読み込んだリソースをRichTextBoxに流し込む
                OssTextBox.Selection.Load(ms, DataFormats.Rtf);

                //カーソル位置を先頭に設定
                OssTextBox.Selection.Select(OssTextBox.CaretPosition.DocumentStart, OssTextBox.CaretPosition.DocumentStart);
            }
        }
    }
}

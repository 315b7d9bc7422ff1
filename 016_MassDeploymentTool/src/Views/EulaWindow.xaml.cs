/*
 * Shows the EULA as RTF in a WinForms RichTextBox hosted inside the WPF window, built when the
 * window loads, and removes the title-bar icon.
 */
using System.Windows;
using System.Windows.Forms;
using Umbrella.Common.Util;
using UmbrellaUIModules.Views.Helper;
using DrawingColor = System.Drawing.Color;

namespace MassDeploymentTool.Views
{
    public partial class EulaWindow : Window 
    {
        public EulaWindow()
        {
            InitializeComponent();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            IconHelper.RemoveIcon(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            RichTextBox richTextBox = new RichTextBox();
            // The RTF is inserted as the selection of an empty box, which loads the whole text
            // into it.
            richTextBox.SelectedRtf = MdtEulaUtil.Get();

            richTextBox.DetectUrls = false;
            richTextBox.ReadOnly = true;
            richTextBox.BorderStyle = BorderStyle.None;
            richTextBox.BackColor = DrawingColor.White;

            // Moves the caret back to the start of the loaded text before the box is shown.
            richTextBox.SelectionStart = 0;

            WinFormsHost.Child = richTextBox;
        }
    }
}

/*
 * Confirmation dialog that shows the given settings text and closes with DialogResult true for
 * Remove and false for Cancel, then reactivates its owner.
 */
using System.Windows;

namespace SettingFileEditor.Views
{
    /// <summary>
    /// RemoveSpecificSettingsDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class RemoveSpecificSettingsDialog
    {
        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            UmbrellaUIModules.Views.Helper.IconHelper.RemoveIcon(this);
        }

        public RemoveSpecificSettingsDialog(string settings = null)
        {
            InitializeComponent();
            this.SettingsText.Text = settings;
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
            // Runs after Close to give focus back to the owner, so Owner must have been set before
            // the dialog is shown.
            this.Owner.Activate();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
            this.Owner.Activate();
        }
    }
}

/*
 * Lets the user pick a specific culture, then saves its LCID to user settings and applies it to
 * the resources and the current thread.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using UmbrellaUIModules.Views.Helper;

namespace SettingFileEditor.Views
{
    /// <summary>
    /// SelectLanguageDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectLanguageDialog
    {
        public SelectLanguageDialog()
        {
            InitializeComponent();
            try
            {
                LangList.ItemsSource = CultureInfo.GetCultures(CultureTypes.AllCultures).Where(c => !c.IsNeutralCulture);
                int lcid = Properties.Settings.Default.DebugCultureLCID;
                // A stored LCID of 0, the setting's default, means no choice was saved, so the
                // current culture is preselected. An LCID that CultureInfo cannot build throws,
                // and the catch also preselects the current culture.
                LangList.SelectedItem = lcid == 0 ? CultureInfo.CurrentCulture : new CultureInfo(lcid);

            }
            catch
            {
                LangList.SelectedItem = CultureInfo.CurrentCulture;
            }

        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            IconHelper.RemoveIcon(this);
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {

            var selected = (CultureInfo)LangList.SelectedItem;
            Properties.Resources.Culture = selected;
            Properties.Settings.Default.DebugCultureLCID = selected.LCID;
            // Saving persists the LCID so the next run preselects it. The thread cultures are set
            // only on the calling thread.
            Properties.Settings.Default.Save();
            System.Threading.Thread.CurrentThread.CurrentCulture = selected;
            System.Threading.Thread.CurrentThread.CurrentUICulture = selected;

            Close();
        }
    }
}

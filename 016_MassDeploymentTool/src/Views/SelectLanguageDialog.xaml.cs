/*
 * Language picker dialog: it lists all specific cultures and preselects the saved culture, or the
 * current one. On confirm, it applies the chosen culture to the resources and the current thread,
 * saves its LCID, and closes.
 */
namespace MassDeploymentTool.Views {
  using System;
  using System.Globalization;
  using System.Linq;
  using System.Threading;
  using System.Windows;
  using MassDeploymentTool.Properties;
  using UmbrellaUIModules.Views.Helper;

  public partial class SelectLanguageDialog : Window {
    public SelectLanguageDialog() {
      this.InitializeComponent();

      try {
        // Neutral cultures are filtered out, leaving only specific cultures.
        this.LangList.ItemsSource =
            CultureInfo.GetCultures(CultureTypes.AllCultures)
                .Where(c => !c.IsNeutralCulture);

        var lcid = Settings.Default.DebugCultureLCID;
        // A saved LCID of 0 means no earlier choice, so the current culture is used.
        this.LangList.SelectedItem = lcid == 0 ?
            CultureInfo.CurrentCulture :
            new CultureInfo(lcid);
      } catch {
        // For example, a saved LCID that no longer maps to a culture throws here and falls back to
        // the current culture.
        this.LangList.SelectedItem = CultureInfo.CurrentCulture;
      }
    }

    protected override void OnSourceInitialized(EventArgs e) {
      base.OnSourceInitialized(e);
      this.RemoveIcon();
    }

    private void button_Click(object sender, RoutedEventArgs e) {
      var culture = (CultureInfo)this.LangList.SelectedItem;
      MassDeploymentTool.Properties.Resources.Culture = culture;
      // The LCID is saved so the next launch preselects the same culture.
      Settings.Default.DebugCultureLCID = culture.LCID;
      Settings.Default.Save();

      // Only the calling thread's cultures change.
      Thread.CurrentThread.CurrentCulture = culture;
      Thread.CurrentThread.CurrentUICulture = culture;

      this.Close();
    }
  }
}

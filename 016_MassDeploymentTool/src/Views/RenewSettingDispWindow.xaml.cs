/*
 * Window for renewing settings: the view-model constructor binds the view model and closes the
 * window whenever its CloseWindow stream emits. The window icon is removed once the native window
 * exists.
 */
namespace MassDeploymentTool.Views {
  using System;
  using System.Reactive.Linq;
  using System.Windows;
  using MassDeploymentTool.ViewModels;
  using UmbrellaUIModules.Views.Helper;

  public partial class RenewSettingDispWindow : Window {
    public RenewSettingDispWindow(RenewSettingDispWindowViewModel vm) {
      if (vm == null)
        throw new ArgumentNullException(nameof(vm));
      this.DataContext = vm;
      // Any exception from Close is swallowed, so a close request that arrives at a bad moment
      // does nothing.
      vm.CloseWindow.Subscribe(_ => {
        try {
          this.Close();
        } catch {
          // Ignore exceptions.
        }
      });

      this.InitializeComponent();
    }

    /// <summary>
    /// This constructor sets no DataContext and subscribes to nothing.
    /// </summary>
    public RenewSettingDispWindow() {
      this.InitializeComponent();
    }

    protected override void OnSourceInitialized(EventArgs e) {
      base.OnSourceInitialized(e);
      // OnSourceInitialized runs once the native window handle exists, after the base handler.
      this.RemoveIcon();
    }
  }
}

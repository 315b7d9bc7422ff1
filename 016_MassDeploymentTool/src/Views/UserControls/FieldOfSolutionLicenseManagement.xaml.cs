/*
 * Code-behind for the solution license management user control; it only builds the XAML content.
 */
namespace MassDeploymentTool.Views.UserControls {
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// ソリューションのライセンス管理画面
  /// </summary>
  public partial class FieldOfSolutionLicenseManagement : UserControl {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public FieldOfSolutionLicenseManagement() {
      this.InitializeComponent();
    }
  }
}

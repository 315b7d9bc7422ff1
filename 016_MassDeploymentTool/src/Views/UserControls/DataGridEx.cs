namespace MassDeploymentTool.Views.UserControls {
  using System.Windows.Controls;

  /// <summary>
  /// Oddly, WPF's default DataGrid code doesn't allow multi-selection on a per-item basis
  /// So without this class, items can only be selected* _once_, never twice*
  /// (*without using ctrl-clicking)
  /// If you're wondering, the make-shift class here is used to expose a hidden variable
  /// Basically, it resets IsUpdatingSelectedItems so the code can set the selected item
  /// Props to https://stackoverflow.com/questions/17492149/wpf-datagrid-allow-the-programmatic-selection-of-same-item-multiple-times#answer-29510613 for the solution
  /// </summary>
  public class DataGridEx : DataGrid {
    /// <summary>
    /// コンストラクタ
    /// </summary>
    static DataGridEx() {
      // The default style is looked up under the DataGridEx key, not the DataGrid key.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGridEx), new System.Windows.FrameworkPropertyMetadata(typeof(DataGridEx)));
    }

    /// <summary>
    /// 値を選択
    /// </summary>
    /// <param name="value"></param>
    public void SelectItem(object value) {
      // Calls made during an update already in progress are ignored.
      if (this.IsUpdatingSelectedItems) {
        return;
      }
      // Begin/End lets this code add to SelectedItems directly, appending to the existing
      // selection.
      this.BeginUpdateSelectedItems();
      this.SelectedItems.Add(value);
      this.EndUpdateSelectedItems();
    }
  }
}

/*
 * Main window code-behind for the device list. The constructor can switch to developer mode and
 * show the language dialog when the SelectLang command-line option is given or either Shift key is
 * held. It then authenticates and shuts the application down on failure; the UI is built only
 * after both steps. Grid handlers keep each SettingProfileDispObj's IsSelected flag in step with
 * the grid selection and apply custom sorts for two columns. Dispose releases the five
 * column-width properties once.
 */
namespace MassDeploymentTool.Views {
  using System;
  using System.ComponentModel;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Reactive.Linq;
  using System.Windows.Data;
  using System.Windows.Input;
  using MassDeploymentTool.Models;
  using MassDeploymentTool.ViewModels;
  using Reactive.Bindings;

  /// <summary>
  /// メインウィンドウ
  /// </summary>
  public partial class MainWindow : Window, IDisposable {
    /// <summary>
    /// Set on the first Dispose call, so later calls skip disposing the width properties.
    /// </summary>
    private bool _disposedValue;

    /// <summary>
    /// ファイルリストの1列目を参照する設定幅
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Generics")]
    public ReactiveProperty<GridLength> FileCell1Width {
      // Each width starts at one star, so the five file-list columns share the space equally until
      // a binding changes them.
      get;
    } = new ReactiveProperty<GridLength>(new GridLength(1, GridUnitType.Star), ReactivePropertyMode.Default);

    /// <summary>
    /// ファイルリストの2列目を参照する設定幅
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Generics")]
    public ReactiveProperty<GridLength> FileCell2Width {
      get;
    } = new ReactiveProperty<GridLength>(new GridLength(1, GridUnitType.Star), ReactivePropertyMode.Default);

    /// <summary>
    /// ファイルリストの3列目を参照する設定幅
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Generics")]
    public ReactiveProperty<GridLength> FileCell3Width {
      get;
    } = new ReactiveProperty<GridLength>(new GridLength(1, GridUnitType.Star), ReactivePropertyMode.Default);

    /// <summary>
    /// ファイルリストの4列目を参照する設定幅
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Generics")]
    public ReactiveProperty<GridLength> FileCell4Width {
      get;
    } = new ReactiveProperty<GridLength>(new GridLength(1, GridUnitType.Star), ReactivePropertyMode.Default);
    
    /// <summary>
    /// ファイルリストの5列目を参照する設定幅
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1006", Justification = "Generics")]
    public ReactiveProperty<GridLength> FileCell5Width {
      get;
    } = new ReactiveProperty<GridLength>(new GridLength(1, GridUnitType.Star), ReactivePropertyMode.Default);

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public MainWindow() {
      // KeyStates is a flags value, so masking with Down checks only the pressed bit and ignores
      // the toggled bit.
      if (CommandLineInterface.Get().Contains(CommandLineOperationType.SelectLang) ||
          (Keyboard.GetKeyStates(Key.LeftShift) & KeyStates.Down) > 0 ||
          (Keyboard.GetKeyStates(Key.RightShift) & KeyStates.Down) > 0) {
        ApplicationService.Instance.IsForDeveloper = true;

        var dialog = new SelectLanguageDialog();
        // ShowDialog blocks until the dialog closes, so the chosen culture is in place before
        // authentication and before InitializeComponent builds the window.
        dialog.ShowDialog();
      }

      // If authentication fails, shutdown is requested with exit code 2 and the constructor
      // returns early, so InitializeComponent is not called.
      if (!ApplicationAuthenticator.Authenticate()) {
        Application.Current.Shutdown(2);
        return;
      }

      this.InitializeComponent();
    }

    /// <summary>
    /// ソート機能
    /// </summary>
    /// <param name="sender">呼び出し元</param>
    /// <param name="e">DataGridSortingEventArgs</param>
    private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e) {
      // CustomSort exists only on ListCollectionView, so the cast throws if the grid's default
      // view is another kind.
      var dgView = (ListCollectionView)CollectionViewSource.GetDefaultView(((DataGrid)sender).ItemsSource);
      // Only an Ascending column flips to Descending; an unsorted or Descending column goes to
      // Ascending, so the first click sorts ascending.
      var direction = e.Column.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
      // Columns are matched by header text against the resource strings, so the match follows the
      // current resource culture.
      var columnName = e.Column.Header.ToString();
      if (columnName == Properties.Resources.MAIN_PROFILE_LIST_HEADER_IPADDRESS) {
        dgView.CustomSort = new SettingProfileDispObjIpAddressComparer(direction);
      } else if (columnName == Properties.Resources.MAIN_PROFILE_LIST_HEADER_NOTIFICATION) {
        if (sender != null) {
          // The grid's Tag supplies the mode; a Tag that is not an IMode is passed as null.
          dgView.CustomSort = new SettingProfileDispObjNotificationComparer(((FrameworkElement)sender).Tag as IMode, direction);
        }
      } else {
        // Other columns leave the event unhandled so the DataGrid's built-in sort runs.
        return;
      }
      // Marking the event handled keeps the built-in sort from replacing CustomSort, and the
      // direction is set by hand so the header arrow shows it and the next click flips it.
      e.Handled = true;
      e.Column.SortDirection = direction;
    }

    /// <summary>
    /// リストで選択されているアイテムとビューモデルの選択状態を同期する処理
    /// </summary>
    /// <param name="sender">呼び出し元</param>
    /// <param name="e">SelectionChangedEventArgs</param>
    private void DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
      // Cast throws if any changed item is not a SettingProfileDispObj.
      foreach (var item in e.RemovedItems.Cast<SettingProfileDispObj>()) {
        item.IsSelected.Value = false;
      }

      foreach (var item in e.AddedItems.Cast<SettingProfileDispObj>()) {
        item.IsSelected.Value = true;
      }
    }

    /// <summary>
    /// 全てを選択ボタンをクリック
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void CheckAll_Clicked(object sender, RoutedEventArgs e) {
      // An indeterminate (null) state counts as unchecked. SelectAll and UnselectAll raise
      // SelectionChanged, which then updates every row's IsSelected flag.
      var isChecked = ((CheckBox)sender).IsChecked ?? false;
      if (isChecked) {
        this.DeviceListDataGrid.SelectAll();
      } else {
        this.DeviceListDataGrid.UnselectAll();
      }
    }

    /// <summary>
    /// 端末が追加にされたときに、追加された端末を選択状態にする
    /// </summary>
    /// <param name="settingProfileDispObj">追加された端末</param>
    public void OnAddedDevice(SettingProfileDispObj settingProfileDispObj) {
      // SelectItem adds to SelectedItems without clearing the current selection, and does nothing
      // while a selection update is already in progress.
      this.DeviceListDataGrid.SelectItem(settingProfileDispObj);
    }

    /// <summary>
    /// データ保存用ツールバーの Loaded イベントハンドラ
    /// </summary>
    private void ToolbarButton_Loaded(object sender, RoutedEventArgs e) {

    }

    /// <summary>
    /// Disposable なフィールドを全部消す
    /// </summary>
    /// <param name="disposing">Disposable なフィールドを消したいか</param>
    protected virtual void Dispose(bool disposing) {
      // With disposing false, only the flag is set and the properties are left alone.
      if (!this._disposedValue) {
        if (disposing) {
          this.FileCell1Width.Dispose();
          this.FileCell2Width.Dispose();
          this.FileCell3Width.Dispose();
          this.FileCell4Width.Dispose();
          this.FileCell5Width.Dispose();
        }

        this._disposedValue = true;
      }
    }

    /// <summary>
    /// IDisposable インタフェースの Dispose メソッド定義
    /// </summary>
    public void Dispose() {
      // The properties are already released, so the finalizer call is suppressed.
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}

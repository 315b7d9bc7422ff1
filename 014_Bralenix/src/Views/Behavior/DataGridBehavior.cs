/*
 * Saves and restores DataGrid column widths through the shared App.SizeModel. On Loaded it maps
 * stored cell names to column header texts and rebuilds GridColumns with one entry per mapped
 * name. When IsRecover is set, it writes the stored widths back to the columns. It then watches
 * each column's Width so that every later resize is written into the matching GridColumns entry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.Views.Helper;
using Microsoft.Xaml.Behaviors;
namespace Bralenix.Views.Behavior
{
    /// <summary>
    /// DataGridの横幅をViewModelの値を用いて保存と復元をする
    /// </summary>
    public class DataGridBehavior : Behavior<DataGrid>
    {
        /// <summary>
        /// Maps a cell name used in App.SizeModel.GridColumns to the header text of its DataGrid
        /// column; it is filled on Loaded.
        /// </summary>
        public Dictionary<string, string> NameDictionary = new Dictionary<string, string>();
        private const int Minwidth = 20;

        /// <summary>初期化時のハンドラを設定</summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += AssociatedObject_Loaded;
        }

        /// <summary>破棄時のハンドラを解除</summary>
        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= AssociatedObject_Loaded;
            base.OnDetaching();
        }

        /// <summary>Viewが開かれたとき、データの復元と変更の監視を行う</summary>
        private void AssociatedObject_Loaded(object sender, RoutedEventArgs e)
        {
            using (var columnSetting = new ColumnSetting("ip_address", true, 1))
            {
                // Item1 becomes the key (cell name) and Item2 the value (header text); two entries
                // with the same Item1 would make ToDictionary throw.
                NameDictionary = columnSetting.ColumnDictionary.Values.ToDictionary(x => x.Item1, x => x.Item2);
                // GetNewList reads the old GridColumns before this assignment replaces it, so
                // saved widths carry over and names missing from the map are dropped.
                App.SizeModel.GridColumns = GetNewList();
                if (App.SizeModel.IsRecover)
                {
                    foreach (var keyValuePair in NameDictionary)
                    {
                        RecoverWidth(keyValuePair.Key, keyValuePair.Value);
                    }
                }
            }

            // Listeners are added only after the restore above, so restoring fires no saves;
            // columns added after Loaded get no listener.
            var descriptor = DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn));
            //この辺の無名関数で所定の処理の書いたらViewMolelで記録と復元が出来る
            foreach (var column in AssociatedObject.Columns)
            {
                descriptor.AddValueChanged(column, ColumnWidth_Changed);
            }
        }

        /// <summary>DataGridのカラムの幅の変更を監視する</summary>
        private void ColumnWidth_Changed(object sender, EventArgs e)
        {
            if (sender is DataGridColumn column)
            {
                foreach (var keyValuePair in NameDictionary)
                {
                    SaveWidth(column, keyValuePair.Key, keyValuePair.Value);
                }
            }
        }

        /// <summary>ViewModelに記録用クラスを参照を渡す</summary>
        private void SaveWidth(DataGridColumn colunm, string cell, string header)
        {
            // Only the entry whose header matches and whose cell name exists is updated;
            // DisplayValue is cast to int, so 123.7 is stored as 123.
            if (colunm.Header.ToString() == header && App.SizeModel.GridColumns.Find(x => x.Name == cell) != null)
            {
                App.SizeModel.GridColumns.Find(x => x.Name == cell)
                    .Width = (int)colunm.Width.DisplayValue;
            }
        }

        /// <summary> ViewModelから参照を受け取下（ 保持したクラスには動的にデータを保存できないため）値を用いてカラムの横幅を変更</summary>
        /// <param name="cell">ViewModelのセル名</param>
        /// <param name="header">関係するCulumnのヘッダ名</param>
        private void RecoverWidth(string cell, string header)
        {
            foreach (var column in AssociatedObject.Columns)
            {
                // Every column with this header text gets the width, so columns with the same
                // header share one stored value.
                if (column.Header.ToString() == header)
                {
                    if (App.SizeModel.GridColumns.Find(x => x.Name == cell) != null)
                    {
                        var length = App.SizeModel.GridColumns.Find(x => x.Name == cell).Width;
                        if (length >= Minwidth)
                        {
                            column.Width = length;
                        }
                    }
                }
            }
        }
        /// <summary>ColumnNameをkeyとして、Viewの現在のカラムの横幅を登録し、保存用の情報を作る</summary>
        /// <returns>保存用の情報</returns>
        private List<Column> GetNewList()
        {
            // Each cell name starts at width 0 and takes the old width of the same name if one
            // exists; for example, an old entry {ip, 150} with map keys ip and name gives {ip,
            // 150} and {name, 0}.
            var newList = NameDictionary.Select(x => x.Key).ToList().ConvertAll(o => new Column() { Name = o, Width = 0 });
            newList.ForEach(x =>
            {
                if (App.SizeModel.GridColumns.Find(t => t.Name == x.Name) != null)
                {
                    x.Width = App.SizeModel.GridColumns.Find(t => t.Name == x.Name).Width;
                }
            });
            return newList;
        }
    }
}

/*
 * Backs a window for choosing which device-list columns are shown and in what order. The left list
 * holds the known columns, filtered by the category chosen in the combo box; index 0 of the combo
 * is the "all" entry. The right list holds the chosen columns in display order. Add and Delete
 * move a column between the two lists, and Up and Down swap it with a neighbour. After each
 * change, Position is renumbered and the button-enable flags are recomputed. GetResult turns the
 * right list back into visibility flags and a column order on the passed-in configuration. The
 * same ColumnSetting objects from _allColumnSettings are shared by both lists, so a Position
 * change made through either list is seen in all of them.
 */
using Umbrella.Common.Util;
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Bralenix.Models.Configurations;
using Umbrella.Common.Data.ConfigurationControl;
using CallbackResult = Umbrella.Common.Data.Result.CallbackResult;
using System.Reflection;
using System.Collections.Generic;
using Bralenix.Properties;
using Livet;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using Reactive.Bindings.Notifiers;
using ReactiveProperty = Reactive.Bindings.ReactiveProperty;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// 表示項目を指定するビューモデル
    /// </summary>
    public class ColumnSettingsWindowViewModel : ViewModel
    {
        /// <summary>
        /// Tells UpdateSelectColumnSettings which action has just changed the right list, so it can
        /// choose the new selected index.
        /// </summary>
        private enum Switcher
        {
            /// <summary>
            /// 追加ボタン
            /// </summary>
            Add,

            /// <summary>
            /// 削除ボタン
            /// </summary>
            Delete,

            /// <summary>
            /// 上へボタン
            /// </summary>
            Up,

            /// <summary>
            /// 下へボタン
            /// </summary>
            Down
        }

        /// <summary>
        /// The configuration passed to the constructor. It is read while the window starts up and
        /// is written back in place by GetResult, which returns this same instance.
        /// </summary>
        private readonly Umbrella.Common.Data.ConfigurationControl.ConfigurationControl _settings;
        /// <summary>
        /// OKボタンクリック
        /// </summary>
        private bool _isAccept = false;

        /// <summary>
        /// 内部保持する設定の全列リスト
        /// </summary>
        private readonly List<ColumnSetting> _allColumnSettings;

        /// <summary>
        /// A default-built ColumnSetting used only for its ColumnDictionary. That dictionary is
        /// keyed by IniKey; Item3 gives a column's category name, and GetResult compares Item1 with
        /// Key.
        /// </summary>
        private readonly ColumnSetting _defaultAllColumnSetting;

        #region コマンド

        /// <summary>
        /// 上へ押下でコール
        /// </summary>
        public ReactiveCommand UpButtonCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 下へ押下でコール
        /// </summary>
        public ReactiveCommand DownButtonCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 追加ボタン押下でコール
        /// </summary>
        public ReactiveCommand AddButtonCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// 削除ボタン押下でコール
        /// </summary>
        public ReactiveCommand DeleteButtonCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Restores the fixed default column list in the right list.
        /// </summary>
        public ReactiveCommand ResetCommand { get; } = new();

        /// <summary>
        /// Accepts the dialog, but only when at least one column is selected.
        /// </summary>
        public ReactiveCommand OkCommand { get; } = new();

        /// <summary>
        /// Closes the dialog without setting the accept flag.
        /// </summary>
        public ReactiveCommand CancelCommand { get; } = new();

        #endregion

        /// <summary>
        /// ComboBoxのListを指定するプロパティ
        /// </summary>
        public ReactiveCollection<string> CategoryListCollection { get; }

        /// <summary>
        /// ComboBox選択Indexを指定するプロパティー
        /// </summary>
        public ReactiveProperty<int> CategoryListSelectedIndex { get; }

        /// <summary>
        /// 左側のリスト
        /// </summary>
        public ReactiveCollection<ColumnSetting> CategoryColumnSettings { get; }

        /// <summary>
        /// 選択状態の要素を指すプロパティ
        /// </summary>
        public ReactiveProperty<ColumnSetting> CategorySelectedItem { get; set; }

        /// <summary>
        /// 選択状態の要素のインデックスを指すプロパティ
        /// </summary>
        public ReactiveProperty<int> CategorySelectedIndex { get; set; }

        /// <summary>
        /// 右側のリスト
        /// </summary>
        public ReactiveCollection<ColumnSetting> SelectColumnSettings { get; }

        /// <summary>
        /// 右側のリストアイテム(複数選択)
        /// </summary>
        public ReactiveCollection<ColumnSetting> SelectedItems { get; set; }

        /// <summary>
        /// 右側選択リトアイテムのIObservable
        /// </summary>
        public IDisposable SelectedItemsSubject { get; set; }

        /// <summary>
        /// 右側ListのSelectedItemの位置を指定
        /// </summary>
        public ReactiveProperty<int> SelectedItemsIndex { get; set; }

        /// <summary>
        /// 上へボタンの押下判定　プロパティ
        /// </summary>
        private ReactiveProperty<bool> EnableUpButton { get; }

        /// <summary>
        /// 下へボタンの押下判定　プロパティ
        /// </summary>
        private ReactiveProperty<bool> EnableDownButton { get; }

        /// <summary>
        /// 追加ボタンの押下判定　プロパティー
        /// </summary>
        private ReactiveProperty<bool> EnableAddButton { get; }

        /// <summary>
        /// 削除ボタンの押下判定　プロパティ
        /// </summary>
        private ReactiveProperty<bool> EnableDeleteButton { get; }

        /// <summary>
        /// 設定Observable 
        /// </summary>
        private IObservable<(CallbackResult Code, bool ResetButtonClick)> UpdateApplicationSettingObservable { get; }

        /// <summary>
        /// 設定Subject
        /// </summary>
        public IDisposable UpdateApplicationSettingSubject { get; set; }

        /// <summary>
        /// Fields are built in dependency order: _allColumnSettings must exist before the category
        /// list and InitSelectSetting read it. The subscriptions are attached last, after every
        /// property they touch has been created.
        /// </summary>
        public ColumnSettingsWindowViewModel(Umbrella.Common.Data.ConfigurationControl.ConfigurationControl settings, Action<string> showMessage, Action closeAction)
        {
            _settings = settings;
            _defaultAllColumnSetting = new ColumnSetting();
            // Each column known for the current mode (advanced or not) becomes a ColumnSetting
            // with visibility false and Position -1. Position -1 marks a column that is not in the
            // right list.
            _allColumnSettings = ConfigurationSectionDeviceListColumn.GetAllColumns(settings.SectionOperationMode.AdvancedModeEnable).Select(key => new ColumnSetting(key, false, -1)).ToList();
            CategoryListCollection = new ReactiveCollection<string> { Resources.Common_Category_All };
            // Category names are added in order of first appearance, without duplicates, after the
            // "all" entry at index 0.
            _allColumnSettings.Select(c => _defaultAllColumnSetting.ColumnDictionary[c.IniKey].Item3).Distinct().ToList().ForEach(CategoryListCollection.Add);
            CategoryColumnSettings = new ReactiveCollection<ColumnSetting>();
            CategorySelectedItem = new ReactiveProperty<ColumnSetting>();
            CategorySelectedIndex = new ReactiveProperty<int>(-1);
            SelectColumnSettings = new ReactiveCollection<ColumnSetting>();
            // The right list starts as the columns saved in the configuration, already numbered 0,
            // 1, 2… in saved order.
            InitSelectSetting().ForEach(SelectColumnSettings.Add);
            SelectedItems = new ReactiveCollection<ColumnSetting>();
            SelectedItemsIndex = new ReactiveProperty<int>(-1);
            EnableUpButton = new ReactiveProperty<bool>();
            EnableDownButton = new ReactiveProperty<bool>();
            EnableAddButton = new ReactiveProperty<bool>();
            EnableDeleteButton = new ReactiveProperty<bool>();
            CategoryListSelectedIndex = new ReactiveProperty<int>(0);
            // A ReactiveProperty pushes its current value to a new subscriber. The left list is
            // therefore filled for index 0 ("all") as soon as this subscription is made.
            CategoryListSelectedIndex.Subscribe(ComBoxChangeCategoryList);
            // Null values are skipped, so clearing the left selection does not recompute the
            // buttons.
            CategorySelectedItem.Where(x => x != null).Subscribe(_ => UpdateButtonExecutability());
            SelectedItemsIndex.Subscribe(_ => UpdateButtonExecutability());
            // The subscription is kept so DisposeIObservable can detach it. Any change to the
            // multi-selection recomputes whether Delete is enabled.
            SelectedItemsSubject = SelectedItems.CollectionChangedAsObservable().Subscribe(_ => UpdateButtonExecutability());
            UpButtonCommand.Subscribe(_ => UpDownButtonExecute(Switcher.Up));
            DownButtonCommand.Subscribe(_ => UpDownButtonExecute(Switcher.Down));
            AddButtonCommand.Subscribe(_ => AddButtonExecute());
            DeleteButtonCommand.Subscribe(_ => DeleteButtonExecute());
            ResetCommand.Subscribe(_ => ResetSettings());
            OkCommand.Subscribe(_ =>
            {
                // An empty right list is refused with a message, and the window stays open.
                if (!SelectColumnSettings.Any())
                {
                    showMessage?.Invoke(Resources.Message_Error_NoColumnSelect);
                    return;
                }

                // The flag is set before the close callback, so a later GetResult reports
                // acceptance.
                _isAccept = true;
                closeAction?.Invoke();
            });
            CancelCommand.Subscribe(_ => closeAction?.Invoke());
        }

        public void DisposeIObservable()
        {
            // Both stored subscriptions are released before the Livet view model's own Dispose
            // runs.
            SelectedItemsSubject?.Dispose();
            UpdateApplicationSettingSubject?.Dispose();

            Dispose();
        }

        /// <summary>
        /// ウィンドウで設定した結果を外部に公開する
        /// </summary>
        /// <returns>[結果, 設定]</returns>
        public (bool Result, Umbrella.Common.Data.ConfigurationControl.ConfigurationControl Setting) GetResult()
        {
            // The write-back happens whether OK or Cancel ended the dialog; only the returned flag
            // differs. The union holds every known column, with the selected ones first.
            var unionList = GetUnionList();
            unionList.ToList().ForEach(c =>
            {
                // For each column, every property of the section that has a SectionKeyAttribute is
                // checked. A property receives the column's visibility when its key maps in
                // ColumnDictionary to an entry whose Item1 equals the column's Key.
                _settings.SectionDeviceListColumn.GetType().GetProperties().ToList().ForEach(p =>
                {
                    var o = p.GetCustomAttributes(typeof(SectionKeyAttribute), false);
                    if (o.Length != 0)
                    {
                        var sectionItemKey = ((SectionKeyAttribute)o[0]).SectionItem;
                        if (c.ColumnDictionary.ContainsKey(sectionItemKey) && c.ColumnDictionary[sectionItemKey].Item1 == c.Key)
                        {
                            p.SetValue(_settings.SectionDeviceListColumn, c.IsVisible.Value);
                        }
                    }
                });

            });


            // The saved order comes from Position. Selected columns are numbered from 0, and
            // unselected ones follow them.
            _settings.SectionDeviceListColumn.SetColumns(unionList.OrderBy(n => n.Position.Value).Select(n => (n.IniKey, n.IsVisible.Value)).ToList());

            // The flag is true only when OK passed its check.
            return _isAccept ? (true, _settings) : (false, _settings);

        }

        /// <summary>
        /// 設定列リスト
        /// </summary>
        /// <returns></returns>
        private List<ColumnSetting> GetUnionList()
        {
            // Builds the full list GetResult needs: the chosen columns, marked visible, followed
            // by every other known column, marked hidden.
            var reList = new List<ColumnSetting>();

            //表示項目に積まれたリスト
            SelectColumnSettings.ForEach(x => x.IsVisible.Value = true);
            // The order of the right list is kept as it is; Positions were renumbered 0..n-1 after
            // the last edit.
            reList.AddRange(SelectColumnSettings);

            //表示項目選択 listにない物を積む
            var addList = new List<ColumnSetting>();

            foreach (var item in _allColumnSettings)
            {
                // Membership is decided by DisplayName, not by object identity.
                if (SelectColumnSettings.FirstOrDefault(x => x.DisplayName == item.DisplayName) == null)
                {
                    addList.Add(item);
                }
            }

            //追加項目は表示選択リストの末尾に追加
            if (addList.Any())
            {
                var lastIndex = 0;
                if (SelectColumnSettings.Any())
                {
                    // Numbering continues from the last chosen Position without adding one first.
                    // For example, if the last chosen column has Position 4, the first appended
                    // column also gets 4 and the next gets 5. The stable OrderBy in GetResult
                    // still keeps the chosen column ahead.
                    lastIndex = SelectColumnSettings.Last().Position.Value;
                }

                //表示項目選択リストにない場合は末尾に付け足しを行う。
                addList.ForEach(x =>
                {
                    // Post-increment: the current value is assigned, then lastIndex grows by one.
                    x.Position.Value = lastIndex++;
                    x.IsVisible.Value = false;
                    reList.Add(x);
                });
            }

            return reList;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <returns></returns>
        private List<ColumnSetting> InitSelectSetting()
        {
            var reList = new List<ColumnSetting>();
            // Reads the saved column keys. A null or empty result leaves the right list empty.
            var iniSettingList = _settings.SectionDeviceListColumn.GetColumnsToDisplay();

            if (iniSettingList is null || !iniSettingList.Any())
            {
                return reList;
            }

            // Sectionから取得した表示項目文字列から_allColumnSettingsにある項目のみ表示処理に含める
            var position = 0;
            foreach (var strItem in iniSettingList)
            {
                // Saved keys with no matching known column are skipped, and the positions stay
                // gap-free. For example, saved [a, x, b] with x unknown gives a=0 and b=1.
                var colItem = _allColumnSettings.FirstOrDefault(x => x.IniKey == strItem);

                if (colItem is null)
                {
                    continue;
                }

                // The ColumnSetting instance from _allColumnSettings is given its position and
                // reused.
                colItem.Position.Value = position++;
                reList.Add(colItem);
            }

            return reList;
        }

        /// <summary>
        /// リセットボタン初期化処理
        /// </summary>
        private List<ColumnSetting> GetResetColumnSettings()
        {
            var reList = new List<ColumnSetting>();
            // The fixed default order for the reset button. Keys that do not exist among the known
            // columns are dropped in the loop below.
            var displaySettingList = new List<string>(){"device_status",
                "model_name",
                "toner_ink_volume",
                "node_name",
                "ip_address",
                "serial_number",
                "mac_address",
                "location",
                "contact",
                "total_page_count",
                "color_page_count",
                "monochrome_page_count",
                "total_scanned_page_count",
                "firm_version_main",
                "firm_version_sub",
                "security_version",
                "connection_type",
                "updated_date",
                "discovered_date",
                "activated_functions",
                "customui_version",
                "customui_writelock"
            };

            // The extra column is offered only in advanced mode.
            if (_settings.IsAdvanceMode())
            {
                displaySettingList.Add("brother_online_status");
            }

            // Sectionから取得した表示項目文字列から_allColumnSettingsにある項目のみ表示処理に含める
            var position = 0;
            foreach (var strItem in displaySettingList)
            {
                var colItem = _allColumnSettings.FirstOrDefault(x => x.IniKey == strItem);

                if (colItem is null)
                {
                    continue;
                }

                // Positions are numbered over the kept entries only, so they run 0..n-1 with no
                // gaps.
                colItem.Position.Value = position++;
                reList.Add(colItem);
            }

            return reList;
        }

        /// <summary>
        /// left Combobox押下時の内容を取得
        /// </summary>
        private void ComBoxChangeCategoryList(int count)
        {
            var sectionDeviceListColumn = _settings.SectionDeviceListColumn;
            // The argument is the combo box index, and index 0 is the "all" category.
            var category = CategoryListCollection[count];

            if (category == null)
            {
                return;
            }
            var tmpList = new List<ColumnSetting>();
            var columnDictionary = _defaultAllColumnSetting.ColumnDictionary;
            // The column set is re-read for the current mode, so a property whose key is not valid
            // in this mode is left out.
            var allColumns = ConfigurationSectionDeviceListColumn.GetAllColumns(_settings.SectionOperationMode.AdvancedModeEnable);

            sectionDeviceListColumn.GetType().GetProperties().ToList().ForEach(p =>
            {
                var sectionItemAttribute = (SectionKeyAttribute)Attribute.GetCustomAttribute(p, typeof(SectionKeyAttribute));
                if (sectionItemAttribute != null &&
                    allColumns.Any(n => n == sectionItemAttribute.SectionItem))
                {
                    // When the category is not "all", the dictionary lookup needs every such key
                    // to be present in ColumnDictionary.
                    if (category == Resources.Common_Category_All || category == columnDictionary[sectionItemAttribute.SectionItem].Item3)
                    {
                        // The shared instance from _allColumnSettings is added, so its Position
                        // and visibility stay the same objects as in the right list.
                        var tmp = _allColumnSettings.FirstOrDefault(x => x.IniKey == sectionItemAttribute.SectionItem);
                        if (tmp is not null)
                        {
                            tmpList.Add(tmp);
                        }
                    }
                }
            });

            // The left list is cleared and refilled only after the new contents are fully built.
            CategoryColumnSettings.Clear();

            tmpList.ForEach(CategoryColumnSettings.Add);
        }


        /// <summary>
        /// 規定値へ戻すボタン押下時
        /// </summary>
        private void ResetSettings()
        {
            // GetResetColumnSettings has already renumbered the Positions 0..n-1. No
            // ModifyPosition call is needed here.
            var resetList = GetResetColumnSettings();

            SelectColumnSettings.Clear();

            resetList.ForEach(x =>
            {
                SelectColumnSettings.Add(x);
            });
            UpdateButtonExecutability();
        }

        /// <summary>
        /// 右向き(追加)ボタン押下時
        /// </summary>
        private void AddButtonExecute()
        {
            // A column already in the right list (matched by DisplayName) is not added again. Add
            // is also disabled in that case.
            var col = SelectColumnSettings.FirstOrDefault(col => col.DisplayName == CategorySelectedItem.Value.DisplayName);
            if (col != null)
            {
                return;
            }

            // The new column takes the next Position after the current last one, or 0 when the
            // right list is empty.
            CategorySelectedItem.Value.Position.Value = SelectColumnSettings.Any() ? SelectColumnSettings.Last().Position.Value + 1 : 0;
            SelectColumnSettings.Add(CategorySelectedItem.Value);

            // This moves the left selection down one row and selects the new last row on the
            // right, so Add can be pressed repeatedly.
            UpdateSelectColumnSettings(Switcher.Add);
            UpdateButtonExecutability();
        }

        /// <summary>
        /// 左向き(削除)ボタン押下時
        /// </summary>
        private void DeleteButtonExecute()
        {
            // Only the first of the selected items is removed.
            var selectedItem = SelectedItems.FirstOrDefault();
            if (selectedItem == null)
            {
                return;
            }

            // Position -1 marks the column as no longer chosen.
            selectedItem.Position.Value = -1;

            SelectColumnSettings.Remove(selectedItem);

            UpdateSelectColumnSettings(Switcher.Delete);
            UpdateButtonExecutability();
        }

        /// <summary>
        /// 上下ボタン押下時
        /// </summary>
        /// <param name="switcher">上下ボタン判定</param>
        private void UpDownButtonExecute(Switcher switcher)
        {
            var firstSelectedItem = SelectedItems.FirstOrDefault();
            if (firstSelectedItem == null)
            {
                return;
            }

            // The neighbour is located from SelectedItemsIndex, not from where the selected item
            // sits. ElementAtOrDefault returns null out of range: at index 0, Up looks at -1 and
            // gets null, and the move is dropped.
            var element = switcher switch 
                { 
                    Switcher.Up => SelectColumnSettings.ElementAtOrDefault(SelectedItemsIndex.Value - 1),
                    Switcher.Down => SelectColumnSettings.ElementAtOrDefault(SelectedItemsIndex.Value + 1),
                    _ => null
                };

            if (element is null)
            {
                return;
            }

            // The two items swap Position values, then the list is rebuilt sorted by Position,
            // which puts them in swapped order.
            var selectedPosition = firstSelectedItem.Position.Value;
            var underPosition = element.Position.Value;

            firstSelectedItem.Position.Value = underPosition;
            element.Position.Value = selectedPosition;
            //listの入れ替え
            var rell = new List<ColumnSetting>(SelectColumnSettings).OrderBy(x => x.Position.Value).ToList();

            // Clearing the collection can change the bound selected index. The value is saved
            // first and written back, so UpdateSelectColumnSettings starts from the index before
            // the move.
            var tempIndex = SelectedItemsIndex.Value;

            SelectColumnSettings.Clear();

            SelectedItemsIndex.Value = tempIndex;

            rell.ForEach(x => SelectColumnSettings.Add(x));

            UpdateSelectColumnSettings(switcher);
            UpdateButtonExecutability();
        }

        /// <summary>
        /// リスト表示更新時に実行する処理を行う
        /// </summary>
        /// <param name="switcher">追加、削除、上下ボタン判定</param>
        private void UpdateSelectColumnSettings(Switcher switcher)
        {
            // Captured before any change below. Delete relies on the index the removed row had.
            var selectedItemIndex = SelectedItemsIndex.Value;

            switch (switcher)
            {
                case Switcher.Add:
                    //左Listの選択中indexの変更
                    if (CategorySelectedIndex.Value < CategoryColumnSettings.Count - 1)
                    {
                        CategorySelectedIndex.Value += 1;
                    }
                    //右Listの選択中indexの変更
                    SelectedItemsIndex.Value = SelectColumnSettings.Count - 1;

                    break;

                // After a removal, the same index now points at the next row. If the last row was
                // removed, the index steps back one; for example, 3 rows left and index 3 becomes
                // 2. An empty list gets -1.
                case Switcher.Delete:
                    //右Listの選択中indexの変更
                    if (SelectColumnSettings.Count == 0)
                    {
                        //右リストが空になった場合
                        SelectedItemsIndex.Value = -1;
                    }
                    else if (selectedItemIndex == SelectColumnSettings.Count)
                    {
                        //右リストの最後から削除した場合
                        SelectedItemsIndex.Value = selectedItemIndex -1;
                    }
                    else
                    {
                        SelectedItemsIndex.Value = selectedItemIndex;
                    }

                    break;

                // The selection follows the moved item. UpDownButtonExecute has already checked
                // that the neighbour exists.
                case Switcher.Up:

                    SelectedItemsIndex.Value = selectedItemIndex - 1;
                    break;

                case Switcher.Down:

                    SelectedItemsIndex.Value = selectedItemIndex + 1;
                    break;
            }

            // Renumbers Position to match list order after every kind of edit. This closes the gap
            // a deletion leaves.
            ModifyPosition();
        }

        /// <summary>
        /// Positionの値を修正
        /// </summary>
        private void ModifyPosition()
        {
            // Gives each row its list index. With three rows, the Positions become 0, 1 and 2.
            var index = 0;
            SelectColumnSettings.ForEach(x => x.Position.Value = index++);
        }

        /// <summary>
        /// ボタン情報を更新する
        /// </summary>
        private void UpdateButtonExecutability()
        {
            // 追加ボタン押下判定
            EnableAddButton.Value = this.CategorySelectedIndex.Value >= 0 ? SelectColumnSettings.FirstOrDefault(item => item.DisplayName == CategorySelectedItem.Value.DisplayName) == null : false;

            // 削除ボタン押下判定
            EnableDeleteButton.Value = SelectedItems.Any();

            // 上へボタン押下判定
            EnableUpButton.Value = !(SelectedItemsIndex.Value <= 0 || SelectedItemsIndex.Value > SelectColumnSettings.Count() - 1);

            //下へボタン押下判定
            EnableDownButton.Value = SelectedItemsIndex.Value >= 0 && SelectedItemsIndex.Value < SelectColumnSettings.Count() - 1;
        }
    }
}

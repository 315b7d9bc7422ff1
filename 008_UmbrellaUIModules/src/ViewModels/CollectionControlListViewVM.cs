/*
 * Backs an editable list of setting items with add, edit and delete commands. Their enabled state
 * follows an enable flag, the list size and the current selection. The view reports its selection
 * through ListViewSelectionChangedCommand, which copies the ListView's selected items into
 * SelectedItemList, and edit and delete then act on that copy. Add and edit open a dialog through
 * the window service. They reject any item whose ToString equals that of an item already in the
 * list, and can show a duplicate message.
 */
using Livet;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using UmbrellaUIModules.Models;
using UmbrellaUIModules.Services;
using System.Windows.Controls;
using UmbrellaUIModules.Common.Services;
using UmbrellaUIModules.Common.Models;
using Reactive.Bindings.Extensions;
using System.Reactive.Concurrency;
using UmbrellaUIModules.ApplicationSettings.Models;

namespace UmbrellaUIModules.ViewModels
{
    public class CollectionControlListViewVM : ViewModel
    {
        public ReactiveCollection<ISettingInformation> SettingList { get; } = new ReactiveCollection<ISettingInformation> ();
        public ReactiveCollection<ISettingInformation> SelectedItemList { get; } = new ReactiveCollection<ISettingInformation> ();
        public ReactiveCommand AddItem { get; }
        public ReactiveCommand EditItem { get; }
        public ReactiveCommand DeleteItem { get; }
        public ReactiveCommand<object> ListViewSelectionChangedCommand { get; } = new ReactiveCommand<object>();
        public ReactiveProperty<bool> IsEnableSettings { get; }
        public ReactiveProperty<bool> IsCheckBoxType { get; }
        public ReactiveProperty<string> ControlTitle { get; }

        public CollectionControlListViewVM(IEnumerable<ISettingInformation> settingList, int maxItemCount, ICollectionControllerService windowService, ICollectionControlMessageData messageData, ReactiveProperty<bool>? isEnableProperty = null, string? controlTitle = null)
        {
            SettingList.AddRangeOnScheduler(settingList);
            // The checkbox style is used only when the caller supplies its own enable property.
            // Otherwise the list gets a private flag that starts true.
            IsCheckBoxType = new ReactiveProperty<bool>((isEnableProperty != null));
            IsEnableSettings = isEnableProperty ?? new ReactiveProperty<bool>(true);
            ControlTitle = new ReactiveProperty<string>(controlTitle ?? "");

            ListViewSelectionChangedCommand.Subscribe(parameter =>
            {
                if (parameter is ListView listView)
                {
                    // Clearing first makes SelectedItemList match the ListView selection exactly
                    // instead of accumulating earlier selections.
                    this.SelectedItemList.Clear();

                    foreach (var item in listView.SelectedItems)
                    {
                        this.SelectedItemList.Add((ISettingInformation)item);
                    }
                }
            });

            // Any change of the enable flag or the list recomputes whether Add can run; the false
            // from the collection stream is only a trigger and is discarded. For example, with
            // maxItemCount 3 and 3 items, Add stays disabled until an item is deleted.
            AddItem = new[] { IsEnableSettings, this.SettingList.ToCollectionChanged().Select(_ => false) }
                .Merge()
                .Select(_ => IsEnableSettings.Value && this.SettingList.Count < maxItemCount)
                .ToReactiveCommand();

            AddItem.Subscribe(_ =>
            {
                var result = windowService.ShowDialog(null);
                if (!result.IsSuccess) return;

                // A single non-null result reports a duplicate through a message box. Several
                // results are added silently, and duplicates are skipped.
                if (result.Value.Count(c => c != null) == 1)
                {//一つのアイテムだけの重複を防止
                    var item = result.Value.First(c => c != null);
                    if (SettingList.FirstOrDefault(f => f.ToString() == item.ToString()) == null)
                    {
                        this.SettingList.Add(item);
                    }
                    else if (!string.IsNullOrEmpty(messageData?.AddSameItemMessage))
                    {
                        var caption = MessageManager.GetInstance().GetAppliName();
                        new MessageBoxService().ShowMessage(caption, messageData.AddSameItemMessage, MessageType.Information, ButtonType.OK);
                    }
                }
                else if (result.Value.Where(i => i != null).Any() == true)
                {//ダイアログで複数アイテムを入力した場合は重複チェックした上で追加する
                    foreach (var item in result.Value.Where(i => i != null))
                    {
                        // SettingList grows inside this loop, so two equal items in one dialog
                        // result also end up as one entry.
                        if (SettingList.FirstOrDefault(n => n.ToString() == item.ToString()) == null)
                        {
                            this.SettingList.Add(item);
                        }
                    }
                }
            });

            // Edit needs exactly one selected item. It starts disabled because of the false
            // initial value.
            EditItem = new[] { IsEnableSettings, this.SelectedItemList.ToCollectionChanged().Select(_ => false) }
                .Merge()
                .Select(_ => IsEnableSettings.Value && this.SelectedItemList.Count == 1).ToReactiveCommand(false);

            EditItem.Subscribe(_ =>
            {
                var selectItem = this.SelectedItemList.First();
                var result = windowService.ShowDialog(selectItem);
                if (!result.IsSuccess) return;
                // The edited value replaces the item at the same index, so the list order is kept.
                // An index of -1 means the selected item is no longer in the list, and the edit is
                // dropped.
                int selectedAddressIndex = this.SettingList.IndexOf(selectItem);
                if (selectedAddressIndex == -1) return;
                if (result.Value?.FirstOrDefault() == null) return;
                // An unchanged display string does nothing. A changed one must not match any
                // existing item.
                if (selectItem.ToString() == result.Value.First().ToString()) return;

                if (this.SettingList.All(b => b.ToString() != result.Value.First().ToString()))
                {
                    this.SettingList[selectedAddressIndex] = result.Value.First();
                }
                else if (!string.IsNullOrEmpty(messageData?.AddSameItemMessage))
                {
                    var caption = MessageManager.GetInstance().GetAppliName();
                    new MessageBoxService().ShowMessage(caption, messageData.AddSameItemMessage, MessageType.Information, ButtonType.OK);
                }
            });

            DeleteItem = new[] { IsEnableSettings, this.SelectedItemList.ToCollectionChanged().Select(_ => false) }
                .Merge()
                .Select(_ => IsEnableSettings.Value && this.SelectedItemList.Any()).ToReactiveCommand(false);

            DeleteItem.Subscribe( _ =>
            { 
                // Iterates a copy, so changes to SelectedItemList during the removals cannot break
                // the enumeration.
                this.SelectedItemList.ToList().ForEach(ip => this.SettingList.Remove(ip));
                this.SelectedItemList.Clear();
            });
        }
    }
}

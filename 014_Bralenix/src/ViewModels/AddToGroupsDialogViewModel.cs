/*
 * Backs a dialog where the user picks static groups, may create new ones, and then confirms or
 * cancels. The constructor copies the incoming groups into GroupList, wires the commands, and
 * subscribes to application-setting updates from DbModule. After each successful setting update,
 * the matching groups' device lists and counts are refreshed from the reloaded configuration. Save
 * sets IsAccept before telling the service that OK was pressed, and GetResult returns the groups
 * only when IsAccept is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Collections.ObjectModel;
using System.Windows;
using Bralenix.Models;
using Bralenix.Models.Configurations;
using Bralenix.Models.RXHelper;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Umbrella.Common.Data.Result;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.ViewModels
{
    public class AddToGroupsDialogViewModel : ViewModel
    {
        private readonly AddToGroupsDialogService _addToGroupsDialogService;

        public ReactiveCommand AddStaticGroupsCommand { get; }

        public ReactiveProperty<ObservableCollection<StaticGroupBaseVm>> GroupList { get; } = new ReactiveProperty<ObservableCollection<StaticGroupBaseVm>>();
        public ReactiveCommand SaveCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CloseCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// Taken from DbModule.Current in the constructor; it emits each settings-update result.
        /// </summary>
        public IObservable<(CallbackResult result, bool isCreator)> UpdateApplicationSettingObservable { get; set; }
        /// <summary>
        /// Keeps the settings-update subscription alive for the dialog's lifetime.
        /// </summary>
        public IDisposable UpdateApplicationSettingSubscribe { get; }
        public ReactiveProperty<Thickness> MarginProperty { get; } = new ReactiveProperty<Thickness>(new Thickness(200, 0, 0, 0));
        public ReactiveProperty<Visibility> AddGroupButtonIsVisible { get; } = new ReactiveProperty<Visibility>(Visibility.Visible);

        private bool IsAccept { get; set; }

        public AddToGroupsDialogViewModel(
            AddToGroupsDialogService addToGroupsDialogService,
            List<StaticGroupBaseVm> groupList,
            MainWindowService service)
        {
            this._addToGroupsDialogService = addToGroupsDialogService;
            this.GroupList.Value = new ObservableCollection<StaticGroupBaseVm>(groupList);

            // Save records acceptance before the service's OK handler runs, so a later GetResult
            // sees IsAccept as true.
            this.SaveCommand.Subscribe(this.Save);

            // The command is enabled only while fewer than 255 groups exist; with 254 groups one
            // more can be added, and after that it is disabled.
            this.AddStaticGroupsCommand = this.GroupList
               .Select(g => g.Count < 255).ToReactiveCommand();
            this.AddStaticGroupsCommand.Subscribe(_ => this.AddStaticGroups(service));

            this.CloseCommand.Subscribe(this._addToGroupsDialogService.OnButtonCancel);

            this.UpdateApplicationSettingObservable = DbModule.Current.UpdateApplicationSettingObservable;
            // ObserveOn moves the handler onto the UI dispatcher, because it writes to bound
            // properties.
            this.UpdateApplicationSettingSubscribe = this.UpdateApplicationSettingObservable.ObserveOn(Application.Current.Dispatcher).Subscribe(x =>
            {
                if (x.result == CallbackResult.Success)
                {
                    var res = new ConfigurationFileLoader().LoadDefaultConfigurationControl();
                    // Item2 is the load-success flag; if loading fails, the groups are left
                    // unchanged.
                    if (res.Item2)
                    {
                        this.GroupList.Value.ToList().ForEach(g =>
                        {
                            // Groups are matched to configuration sections by Id; a group with no
                            // matching section keeps its current devices.
                            var item = res.Item1.SectionStaticGroup.FirstOrDefault(p => p.Id == g.GroupId.Value);
                            if (item != null)
                            {
                                g.DeviceIdList.Value = new ObservableCollection<string>(item.DeviceId);
                                // The count label is built from the device total, e.g. three
                                // devices give "(3)".
                                g.Number.Value = $"({item.DeviceId.Count})";
                            }

                        });
                    }
                }
            });
        }

        private void Save()
        {
            this.IsAccept = true;
            this._addToGroupsDialogService.OnButtonOk();
        }

        private void AddStaticGroups(MainWindowService service)
        {
            var defaultItemInfo = new ConfigurationSectionStaticGroup();
            var groupNameList = this.GroupList.Value.Select(g => g.GroupName.Value).ToList();
            // Existing names are passed so the edit dialog can check the new name against them.
            var editNoteGroupResult = service.ShowEditGroupDialog(defaultItemInfo, groupNameList,0,CreateNoteGroupOrRenameEnum.NewGroup);
            if (editNoteGroupResult.res)
            {
                // A newly created group starts with no devices and is already checked.
                var viewModel = new StaticGroupVm(editNoteGroupResult.groupinfo, new List<string>())
                {
                    IsChecked = { Value = true }
                };
                this.GroupList.Value.Add(viewModel);
                // Adding to the collection does not change the property's value, so ForceNotify
                // re-emits it and the 255-group limit in AddStaticGroupsCommand is evaluated
                // again.
                this.GroupList.ForceNotify();
            }
        }

        public (bool isAccept, List<StaticGroupBaseVm> result) GetResult()
        {
            // Closing through cancel leaves IsAccept false, so callers get null instead of a list.
            if (!this.IsAccept)
            {
                return (false, null);
            }

            return (true, this.GroupList.Value.ToList());
        }
    }
}

/*
 * A view model for a dialog that creates or edits a smart filter configuration section. The
 * constructor deep-copies the incoming section, loads its scalar settings into reactive
 * properties, and turns each non-empty filter list into one condition row. The add, edit,
 * double-click and delete commands change those rows through the service's condition dialog. Each
 * collection change refreshes ConditionCount and the add-menu enable flags. OK closes the dialog
 * only after the duplicate-name check passes; the caller then calls GetResult, which writes the
 * edited values onto the copy and returns it with the accept flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Controls;
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.ViewModels
{
    public class SmartFilterDialogViewModel : ViewModel
    {
        /// <summary>
        /// Names of groups that already exist, kept as given. CheckSettingsValid enumerates it on
        /// every OK press to reject a name that is already taken.
        /// </summary>
        private readonly IEnumerable<string> _existGroupList;

        public SmartFilterDialogViewModel(SmartFilterDialogService service, string title,
            ConfigurationSectionSmartFilter smartFilter,
            IEnumerable<string> groupNames, Action<string, MessageDialogViewModel.MessageType> showMessage,
            Action closeAction)
        {
            // Edit mode is inferred only by comparing the title with the edit-title resource. A
            // caller must pass exactly that string to get edit-mode defaults for the Client and
            // CloudConnection targets.
            var isEditMode = title == Resources.SmartFilterDlg_Title_Edit;

            // All later edits go to this copy, which GetResult returns. The smartFilter argument
            // is only read here in the constructor.
            SmartFilter = smartFilter.DeepCopy();

            _existGroupList = groupNames;

            Title.Value = title;
            Name.Value = SmartFilter.GroupName;
            IsMasterMode.Value = smartFilter.IsMasterMode;
            IsAzureAvailable.Value = smartFilter.HasActiveAzureProfile;
            FilterType.Value = SmartFilter.ConditionsConditionType;
            Network.Value = SmartFilter.ConditionsTargetNetwork;
            Usb.Value = SmartFilter.ConditionsTargetUsb;
            // Client and CloudConnection are loaded only in master mode; otherwise they stay
            // false. Because OkCommand also listens to them, a non-master dialog needs Network or
            // Usb ticked to enable OK.
            if (IsMasterMode.Value)
            {
                if (isEditMode)
                {
                    Client.Value = smartFilter.ConditionsTargetClient;
                    CloudConnection.Value = smartFilter.ConditionsTargetCloudConnection;
                }
                else
                {
                    // A new filter in master mode starts with both targets ticked exactly when an
                    // active Azure profile exists.
                    Client.Value = smartFilter.HasActiveAzureProfile;
                    CloudConnection.Value = smartFilter.HasActiveAzureProfile;
                }
            }

            // Each non-empty list becomes one row, in this fixed order: model, node, MAC, serial,
            // IP, location, contact, client. An empty list yields no row, so a fresh filter starts
            // with zero rows.
            if (SmartFilter.FilterModelName.Any())
                Conditions.Add(new SmartFilterConditionVm(ConditionType.ModelName, SmartFilter.FilterModelName));

            if (SmartFilter.FilterNodeName.Any())
                Conditions.Add(new SmartFilterConditionVm(ConditionType.NodeName, SmartFilter.FilterNodeName));

            if (SmartFilter.FilterMacAddr.Any())
                Conditions.Add(new SmartFilterConditionVm(ConditionType.MacAddress, SmartFilter.FilterMacAddr));

            if (SmartFilter.FilterSerial.Any())
                Conditions.Add(new SmartFilterConditionVm(ConditionType.SerialNumber, SmartFilter.FilterSerial));

            if (SmartFilter.FilterIpAddr.Any())
                Conditions.Add(new SmartFilterConditionVm(ConditionType.IpAddress, SmartFilter.FilterIpAddr));

            if (SmartFilter.FilterLocation.Any())
                Conditions.Add(new SmartFilterConditionVm(ConditionType.Location, SmartFilter.FilterLocation));

            if (SmartFilter.FilterContact.Any())
                Conditions.Add(new SmartFilterConditionVm(ConditionType.Contact, SmartFilter.FilterContact));

            if (SmartFilter.FilterClient.Any())
                Conditions.Add(new SmartFilterConditionVm(ConditionType.Client, SmartFilter.FilterClient));

            // The rows above were added before the handler below is attached, so the count must be
            // set explicitly once.
            ConditionCount.Value = Conditions.Count;
            // Every add, remove or replace keeps ConditionCount, which drives OkCommand, and the
            // add-menu enable flags in step with the rows.
            Conditions.CollectionChanged += (sender, e) =>
            {
                ConditionCount.Value = Conditions.Count;
                UpdateMenuItemStatus();
            };

            ShowAzureHintCommand.Subscribe(_ =>
                showMessage(UmbrellaUIModules.Properties.Resources.MESSAGE_INFO_CONFIGAZURE,
                    MessageDialogViewModel.MessageType.Info));

            AddConditionCommand.Subscribe(obj =>
            {
                // The parameter must be a boxed ConditionType, or the call is ignored. The dialog
                // starts with an empty value list. A row is added only when the user accepts with
                // at least one value, so cancel or an empty result leaves the rows unchanged.
                if (obj == null || !(obj is ConditionType)) return;
                var type = (ConditionType)obj;
                var (accept, values) = service.ShowConditionDialog(type, new List<string>());
                if (accept && values.Count > 0)
                {
                    Conditions.Add(new SmartFilterConditionVm(type, values));
                }
            });
            EditConditionCommand.Subscribe(obj =>
            {
                if (obj == null || !(obj is SmartFilterConditionVm)) return;
                var model = (SmartFilterConditionVm)obj;
                // The dialog is seeded with the row's current values. The replacement goes at the
                // position of SelectedCondition, not of obj, so the view has to keep
                // SelectedCondition on the edited row.
                var (accept, values) = service.ShowConditionDialog(model.Type.Value, model.ContentList.Value);
                if (accept && values.Count > 0)
                {
                    Conditions[Conditions.IndexOf(SelectedCondition.Value)] =
                        new SmartFilterConditionVm(model.Type.Value, values);
                }
            });
            ConditionsDoubleClickCommand.Subscribe(obj =>
            {
                // A double-click uses the grid's SelectedItem in place of a command parameter and
                // then follows the same replace-by-SelectedCondition path as EditConditionCommand.
                if (!(obj is DataGrid gridView)) return;

                if (!(gridView.SelectedItem is SmartFilterConditionVm model)) return;

                var (accept, values) = service.ShowConditionDialog(model.Type.Value, model.ContentList.Value);
                if (accept && values.Count > 0)
                {
                    Conditions[Conditions.IndexOf(SelectedCondition.Value)] =
                        new SmartFilterConditionVm(model.Type.Value, values);
                }
            });
            DeleteConditionCommand.Subscribe(parameter =>
            {
                // Only an IList parameter, such as a set of selected items, is handled. It is
                // copied with ToList, so the loop does not enumerate a list that the removals
                // could change. Items that are not among Conditions are skipped.
                if (parameter is System.Collections.IList list)
                {
                    list.OfType<SmartFilterConditionVm>().ToList().ForEach(n =>
                    {
                        if (Conditions.Contains(n))
                        {
                            Conditions.Remove(n);
                        }
                    });
                }
            });
            // OK can run only with at least one row, a non-empty name and one or more ticked
            // targets. For example, one row, name "A" and all targets false keeps it disabled;
            // ticking Usb enables it. The initial true is replaced as soon as every source pushes
            // its current value on subscribe.
            OkCommand = ConditionCount
                .CombineLatest(Name, Network, Usb, Client, CloudConnection,
                    (count, name, network, usb, client, connector) => count > 0 &&
                                                                      !string.IsNullOrEmpty(name) &&
                                                                      (network || usb || client || connector))
                .ToReactiveCommand(true);

            OkCommand.Subscribe(() =>
            {
                // On a duplicate name the error is shown and the dialog stays open, with IsAccept
                // left unchanged.
                var result = CheckSettingsValid();
                if (!result.valid)
                {
                    showMessage?.Invoke(result.message, MessageDialogViewModel.MessageType.Error);
                    return;
                }
                IsAccept = true;
                closeAction();
            });

            // Cancel closes without touching IsAccept, so GetResult then reports false.
            CancelCommand.Subscribe(closeAction);

            // There is one menu entry per condition type, enabled only while no row of that type
            // exists. Adding through the menu therefore gives each type at most one row, which
            // GetResult relies on when it maps rows to lists.
            MenuList.Add(new MenuItemVm(ConditionType.ModelName,
                Conditions.All(c => c.Type.Value != ConditionType.ModelName)));
            MenuList.Add(new MenuItemVm(ConditionType.NodeName,
                Conditions.All(c => c.Type.Value != ConditionType.NodeName)));
            MenuList.Add(new MenuItemVm(ConditionType.IpAddress,
                Conditions.All(c => c.Type.Value != ConditionType.IpAddress)));
            MenuList.Add(new MenuItemVm(ConditionType.SerialNumber,
                Conditions.All(c => c.Type.Value != ConditionType.SerialNumber)));
            MenuList.Add(new MenuItemVm(ConditionType.MacAddress,
                Conditions.All(c => c.Type.Value != ConditionType.MacAddress)));
            MenuList.Add(new MenuItemVm(ConditionType.Location,
                Conditions.All(c => c.Type.Value != ConditionType.Location)));
            MenuList.Add(new MenuItemVm(ConditionType.Contact,
                Conditions.All(c => c.Type.Value != ConditionType.Contact)));
            MenuList.Add(new MenuItemVm(ConditionType.Client,
                Conditions.All(c => c.Type.Value != ConditionType.Client)));
        }

        /// <summary>
        /// Contains uses default string equality, so the check is exact and case-sensitive: "Lab"
        /// and "lab" count as different names.
        /// </summary>
        private (bool valid, string message) CheckSettingsValid()
        {
            return !_existGroupList.Contains(Name.Value)
                ? (true, string.Empty)
                : (false, Resources.Message_Error_DuplicatedFilterName);
        }

        /// <summary>
        /// Recomputes every menu item's Enable from scratch, so removing the last row of a type
        /// re-enables that type's entry.
        /// </summary>
        public void UpdateMenuItemStatus()
        {
            if (Conditions == null) return;
            MenuList.ToList()
                .ForEach(n => n.Enable.Value = Conditions.All(c => c.Type.Value != n.ConditionType.Value));
        }

        /// <summary>
        /// Set only by OkCommand after validation passes, and returned as the first element of
        /// GetResult.
        /// </summary>
        private bool IsAccept { get; set; }

        public ReactiveProperty<string> Title { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<string> Name { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<bool> Network { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> Usb { get; } = new ReactiveProperty<bool>(); 
        public ReactiveProperty<bool> Client { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> CloudConnection { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsMasterMode { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<bool> IsAzureAvailable { get; } = new ReactiveProperty<bool>();
        public ReactiveProperty<ConfigurationSectionSmartFilter.ConditionType> FilterType { get; } = new ReactiveProperty<ConfigurationSectionSmartFilter.ConditionType>();
        public ReactiveCollection<SmartFilterConditionVm> Conditions { get; } = new ReactiveCollection<SmartFilterConditionVm>();
        /// <summary>
        /// Unlike the plain properties, this mode omits the distinct-value filter, so every
        /// assignment in the CollectionChanged handler is pushed to OkCommand, even an unchanged
        /// count such as after a replace.
        /// </summary>
        public ReactiveProperty<int> ConditionCount { get; } = new ReactiveProperty<int>(0,ReactivePropertyMode.RaiseLatestValueOnSubscribe);
        /// <summary>
        /// Bound to the grid selection. Both edit paths use it to find the index of the row to
        /// replace.
        /// </summary>
        public ReactiveProperty<SmartFilterConditionVm> SelectedCondition { get; } = new ReactiveProperty<SmartFilterConditionVm>();
        public ReactiveCollection<MenuItemVm> MenuList { get; } = new ReactiveCollection<MenuItemVm>();

        public ReactiveCommand AddConditionCommand { get; } = new ReactiveCommand();
        public ReactiveCommand EditConditionCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ShowAzureHintCommand { get; } = new ReactiveCommand();
        public ReactiveCommand<object> ConditionsDoubleClickCommand { get; } = new ReactiveCommand<object>();
        public ReactiveCommand DeleteConditionCommand { get; } = new ReactiveCommand();
        /// <summary>
        /// Created in the constructor because it combines other properties that must exist first.
        /// </summary>
        public ReactiveCommand OkCommand { get; }
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// The deep-copied working section that GetResult fills in and hands back.
        /// </summary>
        private ConfigurationSectionSmartFilter SmartFilter { get; }

        /// <summary>
        /// Call this after the dialog closes. Every filter list is first reset to a new empty list,
        /// then each row's values are written to its type's list. For example, if a filter had
        /// model and IP rows and the user deleted the IP row, FilterIpAddr comes back empty.
        /// </summary>
        public ValueTuple<bool, ConfigurationSectionSmartFilter> GetResult()
        {
            // The name goes through CheckAndSet like the lists below, while the other scalar
            // settings are assigned directly.
            ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.GroupName, Name.Value);
            SmartFilter.ConditionsConditionType = FilterType.Value;
            SmartFilter.ConditionsTargetNetwork = Network.Value;
            SmartFilter.ConditionsTargetUsb = Usb.Value;
            // Outside master mode these two targets are not written, so the copy keeps the values
            // it got from DeepCopy.
            if (IsMasterMode.Value)
            {
                SmartFilter.ConditionsTargetClient = Client.Value;
                SmartFilter.ConditionsTargetCloudConnection = CloudConnection.Value;
            }

            ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterModelName, new List<string>());
            ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterNodeName, new List<string>());
            ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterMacAddr, new List<string>());
            ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterIpAddr, new List<string>());
            ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterSerial, new List<string>());
            ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterContact, new List<string>());
            ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterLocation, new List<string>());
            ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterClient, new List<string>());

            foreach (var condition in Conditions)
            {
                // A row with no values is skipped, which leaves its list as the empty list
                // assigned above.
                if (condition.ContentList.Value.Count == 0)
                    continue;
                if (condition.Type.Value == ConditionType.ModelName)
                {
                    ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterModelName,
                        condition.ContentList.Value);
                }
                else if (condition.Type.Value == ConditionType.NodeName)
                {
                    ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterNodeName,
                        condition.ContentList.Value);
                }
                else if (condition.Type.Value == ConditionType.MacAddress)
                {
                    ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterMacAddr,
                        condition.ContentList.Value);
                }
                else if (condition.Type.Value == ConditionType.IpAddress)
                {
                    ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterIpAddr,
                        condition.ContentList.Value);
                }
                else if (condition.Type.Value == ConditionType.SerialNumber)
                {
                    ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterSerial,
                        condition.ContentList.Value);
                }
                else if (condition.Type.Value == ConditionType.Contact)
                {
                    ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterContact,
                        condition.ContentList.Value);
                }
                else if (condition.Type.Value == ConditionType.Location)
                {
                    ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterLocation,
                        condition.ContentList.Value);
                }
                else if (condition.Type.Value == ConditionType.Client)
                {
                    ConfigurationPropertySetHelper.CheckAndSet(SmartFilter, p => p.FilterClient,
                        condition.ContentList.Value);
                }
            }

            // The same copy is returned whether or not the dialog was accepted, with the edits
            // applied in both cases. Callers must check the flag before using it.
            return (IsAccept, SmartFilter);
        }
    }
}

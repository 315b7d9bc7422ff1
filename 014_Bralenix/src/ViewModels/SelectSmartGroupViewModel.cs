/*
 * Drives a smart-group picker. It builds one item per smart filter and disables groups already
 * listed in existSmartGroup. OK is possible only while an item is selected. Afterwards GetResult
 * reports whether OK was pressed, together with the items whose checkbox is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.ViewModels
{
    public class SelectSmartGroupViewModel : ViewModel
    {
        public ReactiveCollection<SmartGroupItemViewModel> GroupList { get; } = new ReactiveCollection<SmartGroupItemViewModel>();

        public ReactiveProperty<SmartGroupItemViewModel> SelectedItem { get; } = new ReactiveProperty<SmartGroupItemViewModel>();

        public ReactiveCommand OkCommand { get; }

        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        private bool _isAccept = false;

        public SelectSmartGroupViewModel(List<ConfigurationSectionSmartFilter> groupList, List<(string id, string name)> existSmartGroup, Action closeAction)
        {
            // SelectedItem's non-null stream becomes the command's can-execute source, so OK is
            // disabled until an item is selected.
            OkCommand = SelectedItem.Select(n => n != null).ToReactiveCommand();
            OkCommand.Subscribe(_ =>
            {
                _isAccept = true;
                closeAction.Invoke();
            });
            groupList.ForEach(group => GroupList.Add(new SmartGroupItemViewModel(group.GroupName, group.Id, false)));
            CancelCommand.Subscribe(closeAction);
            // Matching is on id only, e.g. existSmartGroup containing "g1" disables the item with
            // Id g1; an empty list leaves all enabled.
            GroupList.ToList().ForEach(n => n.IsEnable.Value = existSmartGroup.All(g => g.id != n.Id.Value));
        }

        public (bool isAccept, List<(string id, string name)> resGroup) GetResult()
        {
            // The result is built from each item's IsSelect flag, not from SelectedItem.
            return (_isAccept, GroupList.Where(n => n.IsSelect.Value).Select(n=>(n.Name.Value, n.Id.Value)).ToList());
        }
    }
}

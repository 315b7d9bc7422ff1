/*
 * Builds the view models for smart groups and for a three-level static group tree from
 * configuration sections, flagging the stored selected group and sub-group. CreateSmartGroup
 * replaces SmartGroupList outright. CreateStaticGroup first attaches third-level entries to
 * second-level groups by ParentGroupId, then second-level groups to top-level groups, and appends
 * one StaticGroupVm per top-level group to StaticGroupList. Both methods read
 * notDeletedDeviceIdList and the stored selected ids.
 */
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Microsoft.Xaml.Behaviors;
using Reactive.Bindings;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography;
using System.Xml.Linq;
using Umbrella.Common;
using Umbrella.Common.Data;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels
{
    public partial class MainWindowViewModel : ViewModel
    {
        void CreateSmartGroup()
        {
            // Setting a new collection raises one Value change; the selection flag is true only
            // for the entry whose Id equals selectedSmartGroupId.
            SmartGroupList.Value = new System.Collections.ObjectModel.ObservableCollection<SmartGroupVm>(Configuration.SectionSmartFilter
                .Select(g => new SmartGroupVm(g, notDeletedDeviceIdList, g.Id == selectedSmartGroupId)));
        }

        void CreateStaticGroup()
        {
            var groupInfoList = Configuration.SectionStaticGroup.ToList();
            var subGroupSubList = Configuration.SectionStaticGroupSubSub.ToList();
            var subGroupList = new List<(ConfigurationSectionStaticGroup item, List<ConfigurationSectionStaticGroup> subSubList)>();

            foreach (var item in Configuration.SectionStaticGroupSub.ToList())
            {
                // Entries are removed from subGroupSubList once claimed, so each entry goes to the
                // first sub-group in section order whose Id matches the entry's ParentGroupId.
                List<ConfigurationSectionStaticGroup> subSubList = subGroupSubList
                    .Where(x => x.ParentGroupId == item.Id)
                    .ToList();

                if (subSubList.Count > 0)
                    subSubList.ForEach(sub =>
                    {
                        subGroupSubList.Remove(sub);
                    });

                // A sub-group with no matching children is still kept, with an empty list.
                subGroupList.Add((item, subSubList));
            }

            var newSubList = new List<(ConfigurationSectionStaticGroup item, List<(ConfigurationSectionStaticGroup item, List<ConfigurationSectionStaticGroup> subSubList)>)>();
            foreach (var item in groupInfoList)
            {
                // Claimed sub-groups are removed as above, so a sub-group whose ParentGroupId
                // matches no top-level Id is never shown. The same holds for unmatched third-level
                // entries.
                var parentSubList = subGroupList
                    .Where(x => x.item.ParentGroupId == item.Id)
                    .ToList();

                if (parentSubList.Count > 0)
                    parentSubList.ForEach(sub =>
                    {
                        subGroupList.Remove(sub);
                    });

                newSubList.Add((item, parentSubList));
            }

            // Items are appended to the existing StaticGroupList collection rather than a new one
            // being assigned, unlike CreateSmartGroup.
            foreach (var items in newSubList)
            {
                var item = new StaticGroupVm(items.item, notDeletedDeviceIdList, true, false, items.item.Id == selectedStaticGroupId);
                item.CreateSubGroupInit(items.Item2);
                // The selected sub-group is searched for only under the selected top-level group.
                // The second level is checked first, then every third-level entry in order, and
                // the first match wins.
                if (item.IsSelect.Value)
                {
                    var selectedSubList = item.AzureConnectTypes.Value.ToList();
                    if (selectedSubList.Count > 0)
                    {
                        var selectedSub = selectedSubList.FirstOrDefault(x => x.GroupId.Value == selectedStaticSubGroupId);
                        if (selectedSub != null)
                            selectedSub.IsSelect.Value = true;
                        else
                        {
                            // An empty SubMenu contributes nothing to the flattened list.
                            var nestedSubs = selectedSubList.SelectMany(x =>
                            {
                                var tt = x.SubMenu.Value;
                                if (tt.Count > 0)
                                    return tt;
                                else return new System.Collections.ObjectModel.ObservableCollection<StaticGroupSubVm>();
                            }).ToList();

                            var nestedSelectedSub = nestedSubs.FirstOrDefault(x => x.GroupId.Value == selectedStaticSubGroupId);
                            if (nestedSelectedSub != null)
                                nestedSelectedSub.IsSelect.Value = true;
                        }
                    }
                }
                StaticGroupList.Value.Add(item);
            }

        }
    }
}

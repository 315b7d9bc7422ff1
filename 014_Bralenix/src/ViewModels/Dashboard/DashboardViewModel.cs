/*
 * Holds one group for the dashboard, picks the group's icon from its runtime type, and toggles a
 * static group's tree view when the command fires with that group as its parameter.
 */
using System;
using Bralenix.Models;
using Bralenix.Properties;
using Bralenix.Services;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Microsoft.WindowsAPICodePack.Dialogs;
using Reactive.Bindings;
using Umbrella.Common.Util;
using Umbrella.Common.Util.DetailsUsage;

namespace Bralenix.ViewModels.Dashboard;

public class DashboardViewModel : ViewModel
{
    public ReactiveProperty<GroupVm> Group { get; } = new ReactiveProperty<GroupVm>();
    public ReactiveProperty<bool> IsSelected { get; } = new ReactiveProperty<bool>(false);
    public ReactiveProperty<string> Icon { get; } = new ReactiveProperty<string>(string.Empty);
    public ReactiveCommand StaticGroupTreeViewShowCommand { get; } = new ReactiveCommand();

    public DashboardViewModel(GroupVm group)
    {
        Group.Value = group;
        // Static group types are tested before smart groups, and any other group type gets the
        // all-devices image.
        Icon.Value = group switch
        {
            StaticGroupDashboardBaseVm => "pack://application:,,,/Resources/Image/Groups.png",
            SmartGroupVm => "pack://application:,,,/Resources/Image/SmartFilter.png",
            _ => "pack://application:,,,/Resources/Image/AllDevices.png",
        };

        StaticGroupTreeViewShowCommand.Subscribe(obj =>
        {
            // Any other parameter, including null, is ignored; a matching parameter flips IsShown,
            // so each call alternately shows and hides the tree.
            if (obj is StaticGroupDashboardVm staticGroupDashboardVm)
            {
                staticGroupDashboardVm.IsShown.Value = !staticGroupDashboardVm.IsShown.Value;
            }
        });
    }
}

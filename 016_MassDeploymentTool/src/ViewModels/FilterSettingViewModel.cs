/*
 * Wraps an IndividualItemSelection for display. It reads the filter setting's message ID and JSON
 * path from the model on each access, and passes the model's IsSelected property through as the
 * check state.
 */
using Livet;
using System.Windows;
using Umbrella.PF.Control.Deploy;
using MassDeploymentTool.Extensions;
using MassDeploymentTool.Models;
using Reactive.Bindings;

namespace MassDeploymentTool.ViewModels;

public class FilterSettingViewModel
{
    MassDeploymentTool.Models.IndividualItemSelection model;

    public string MessageID => this.model.FilterSetting.MessageID;

    public string JsonPath => this.model.FilterSetting.JsonPath;

    public ReactiveProperty<bool> IsChecked => this.model.IsSelected;

    public FilterSettingViewModel(MassDeploymentTool.Models.IndividualItemSelection selection)
    {
        this.model = selection;
    }
}

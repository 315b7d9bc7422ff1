/*
 * Defines three small view models for a discovery action screen. AssociateActionViewModel turns an
 * apply action, or a type with a condition name and id, into a bindable item name, profile type
 * and condition text. SmartFilterConditionVm pairs a condition type with its value list and a
 * comma-joined display string. MenuItemVm pairs a condition type with an enabled flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.AutoProvisioning;
using Umbrella.Common.Data.ConfigurationControl;
using static Umbrella.Common.Data.DeviceActionScenario.DeviceActionScenarioData;
using Umbrella.Common.Data.DiscoveryAutomation;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.TaskLog;
using Umbrella.Common.Util;
using Umbrella.Common.Util.AutoConfiguration;
using Reactive.Bindings.Extensions;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Res = Bralenix.Properties.Resources;

namespace Bralenix.ViewModels.ContentVMs
{
    /// <summary>
    /// Id is read-only and set once by whichever constructor runs, so a row keeps the profile id it
    /// was built with.
    /// </summary>
    public class AssociateActionViewModel : ViewModel
    {
        public string Id { get; } = string.Empty;
        public ReactiveProperty<string> ItemName { get; }
        public ReactiveProperty<ProfileType> Type { get; }
        public ReactiveProperty<string> Condition { get; }
        /// <summary>
        /// Starts as true in both constructors, and neither constructor changes it.
        /// </summary>
        public ReactiveProperty<bool> IsEnable { get; } = new ReactiveProperty<bool>(true);

        public AssociateActionViewModel(ApplyAction action)
        {
            Id = action.ProfileId;
            ItemName = new ReactiveProperty<string>(TypeToItemName(action.ProfileType));
            Type = new ReactiveProperty<ProfileType>(action.ProfileType);
            Condition = new ReactiveProperty<string>(action.ProfileName);
        }

        /// <summary>
        /// The cast from ApplyActionType to ProfileType goes by underlying numeric value, so Type
        /// and ItemName are right only for values that mean the same action in both enums.
        /// </summary>
        public AssociateActionViewModel(ApplyActionType type, string conditionName, string id)
        {
            Id = id;
            ItemName = new ReactiveProperty<string>(TypeToItemName((ProfileType)type));
            Type = new ReactiveProperty<ProfileType>((ProfileType)type);
            Condition = new ReactiveProperty<string>(conditionName);
        }

        /// <summary>
        /// Maps a profile type to its localized menu label, and UserSettings uses the common master
        /// settings text. Any other value, including a cast value with no named member, gives an
        /// empty string.
        /// </summary>
        private string TypeToItemName(ProfileType type) => type switch
        {
            ProfileType.AddToGroup => Res.NewDiscoveryActionUserControl_MenuItem_AddToGroup_Mess,
            ProfileType.Log => Res.NewDiscoveryActionUserControl_MenuItem_Log_Mess,
            ProfileType.Notification => Res.NewDiscoveryActionUserControl_MenuItem_Notification_Mess,
            ProfileType.UserSettings => Res.Common_Task_MasterSettings,
            _ => string.Empty,
        };
    }

    public class SmartFilterConditionVm : ViewModel
    {
        public ReactiveProperty<ConditionType> Type { get; }
        public ReactiveProperty<string> DisplayContent { get; }
        public ReactiveProperty<List<string>> ContentList { get; }

        public SmartFilterConditionVm(ConditionType type, List<string> content)
        {
            Type = new ReactiveProperty<ConditionType>(type);
            ContentList = new ReactiveProperty<List<string>>(content);
            // DisplayContent is worked out once from the starting list, so ["A","B"] shows "A,B".
            // A later change to ContentList.Value does not update it, and content must not be
            // null, because string.Join throws on a null sequence.
            DisplayContent = new ReactiveProperty<string>(string.Join(",", content));
        }
    }

    public class MenuItemVm : ViewModel
    {
        public ReactiveProperty<ConditionType> ConditionType { get; }
        public ReactiveProperty<bool> Enable { get; }

        public MenuItemVm(ConditionType conditionType, bool enable)
        {
            this.ConditionType = new ReactiveProperty<ConditionType>(conditionType);
            Enable = new ReactiveProperty<bool>(enable);
        }
    }
}

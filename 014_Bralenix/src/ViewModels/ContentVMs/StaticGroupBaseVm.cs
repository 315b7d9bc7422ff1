/*
 * Shared base for static group nodes: it holds the group setting a node was built from and its
 * depth kind, and rebuilds a setting from the node's current state. The root and second-level
 * nodes also write back whether their sub-groups are shown.
 */
using Bralenix.Models;
using NLog;
using Reactive.Bindings;
using Umbrella.Common.Data.ConfigurationControl;
using System.Collections.Generic;
using System.Linq;
using Bralenix.Properties;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;
using System.Windows;

namespace Bralenix.ViewModels.ContentVMs
{
    public class StaticGroupBaseVm : GroupVm
    {
        /// <summary>
        /// チェックフラグ
        /// </summary>
        public ReactiveProperty<bool> IsChecked { get; protected set; }

        /// <summary>
        /// 選択可不可の判断
        /// </summary>
        public ReactiveProperty<bool> IsEnable { get; protected set; }

        /// <summary>
        /// DistinctUntilChanged drops repeated values, and RaiseLatestValueOnSubscribe gives each
        /// new subscriber the current value, which starts as Visible.
        /// </summary>
        public ReactiveProperty<Visibility> AddSubGroupVisibility { get; } = new ReactiveProperty<Visibility>(Visibility.Visible, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

        /// <summary>
        /// Stored as passed here; StaticGroupVm replaces it after the base constructor returns.
        /// </summary>
        protected ConfigurationSectionStaticGroup Group { get; set; }

        public StaticGroupSubNoteType NoteType { get; }

        /// <summary>
        /// StaticGroupAdd用の初期化
        /// </summary>
        /// <param name="noteType">テーブルに表示される深さ種類。表示用。例えばワンレベルの場合NoteType.One</param>
        /// <param name="group">グループの情報</param>
        /// <param name="groupName">グループ名を表示</param>
        /// <param name="deviceIds">  現在のグループに含まれる機器 </param>
        /// <param name="allDeviceIds">すべての機器</param>
        /// <param name="id">グループID</param>
        /// <param name="isSelected">選択可能がどうか</param>
        public StaticGroupBaseVm(StaticGroupSubNoteType noteType, ConfigurationSectionStaticGroup group, string groupName, List<string> deviceIds, List<string> allDeviceIds, string id, bool isSelected = false) :
            base(groupName, deviceIds, allDeviceIds, id, isSelected)
        {
            Group = group;
            NoteType = noteType;

        }

        public ConfigurationSectionStaticGroup GetGroupInfo()
        {
            var group = DeepCopyHelper.DeepCopy(Group);
            // The name and the device list come from the node, not from the stored setting, so
            // renames and device changes made on the node are carried into the result.
            group.CheckAndSet(g => g.GroupName, GroupName.Value);
            group.CheckAndSet(g => g.DeviceId, DeviceIdList.Value.ToList());

            // Only the root (from IsShown) and second-level nodes (from IsExpanded) set ShowMenu,
            // to yes or no; third-level nodes keep the stored value.
            if (this is StaticGroupVm staticRoot) group.ShowMenu = staticRoot.IsShown.Value ? "yes" : "no";
            else if (this is StaticGroupSubVm subVm && NoteType == StaticGroupSubNoteType.Two) group.ShowMenu = subVm.IsExpanded.Value ? "yes" : "no";
            return group;
        }

        /// <summary>
        /// 機器を追加
        /// </summary>
        /// <param name="allDeviceIds"></param>
        /// <param name="machineid"></param>
        public void AddDevice(List<string> allDeviceIds, string machineid)
        {
            // The list is replaced before delegating, so the one-argument AddDevice runs with the
            // new list in place.
            this.AllDeviceIds = allDeviceIds;

            this.AddDevice( machineid);
        }
    }
}

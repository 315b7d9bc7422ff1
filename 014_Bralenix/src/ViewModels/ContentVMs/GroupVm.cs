using Reactive.Bindings;
using System.Collections.Generic;

using Livet;
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Bralenix.Models;

namespace Bralenix.ViewModels.ContentVMs
{
    /// <summary>
    /// Static Group、Dynamic Groupの親クラス
    /// </summary>
    public class GroupVm : Livet.ViewModel
    {

        #region Properties

        public ReactiveProperty<string> GroupName { get; }

        public ReactiveProperty<string> Number { get; }

        public ReactiveProperty<bool> IsSelect { get; }

        public ReactiveProperty<ObservableCollection<string>> DeviceIdList { get; }

        public ReactiveProperty<string> GroupId { get; }

        /// <summary>
        /// 登録可能なデバイスリスト
        /// </summary>
        public List<String> AllDeviceIds { get; protected set; }

        #endregion

        #region Constructors

        public GroupVm(string groupname, List<string> deviceIds, List<string> allDeviceIds, string id, bool isSelected = false)
        {
            this.AllDeviceIds = allDeviceIds;
            this.DeviceIdList = new ReactiveProperty<ObservableCollection<string>>(new ObservableCollection<string>(deviceIds));
            this.GroupName = new ReactiveProperty<string>(groupname);
            this.IsSelect = new ReactiveProperty<bool>(isSelected);
            this.Number = new ReactiveProperty<string>(string.Empty);
            this.GroupId = new ReactiveProperty<string>(id);

            this.ModifyDeviceNumber();
        }


        #endregion

        #region Methods
        /// <summary>
        /// 選択したデバイスを登録する
        /// </summary>
        /// <param name="machineId"></param>
        public void AddDevice(string machineId)
        {
            if (!DeviceIdList.Value.Contains(machineId))
            {
                DeviceIdList.Value.Add(machineId);
            }
        }
        /// <summary>
        /// 選択したデバイスを除去する
        /// </summary>
        /// <param name="machineId"></param>
        public void RemoveDevice(string machineId = null)
        {
            if (machineId == null)
            {
                DeviceIdList.Value.Clear();
                return;
            }

            if (!DeviceIdList.Value.Contains(machineId))
            {
                return;
            }
            DeviceIdList.Value.Remove(machineId);
        }

        protected virtual void ModifyDeviceNumber()
        {
            this.DeviceIdList.Subscribe(x =>
            {
                this.Number.Value = string.Format("({0})", DeviceIdList.Value.Count);
            });
        }

        #endregion
    }
}

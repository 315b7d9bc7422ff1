using System.Collections.Generic;
using Reactive.Bindings;
using System.Linq;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Models;


namespace Bralenix.ViewModels.ContentVMs
{
    public class StaticGroupDashboardBaseVm: GroupVm
    {
        #region Properties

        protected ConfigurationSectionStaticGroup Group { get; set; }

        public StaticGroupSubNoteType NoteType { get; }

        #endregion

        #region Contructors
        public StaticGroupDashboardBaseVm(StaticGroupSubNoteType noteType, string groupName, List<string> deviceIds, List<string> allDeviceIds, string id, bool isSelected = false) : base(groupName, deviceIds, allDeviceIds, id, isSelected)
        {
            this.NoteType = noteType;
        }

        #endregion

        #region Methods


        public ConfigurationSectionStaticGroup GetGroupInfo()
        {
            var group = DeepCopyHelper.DeepCopy<ConfigurationSectionStaticGroup>(Group);

            group.CheckAndSet(c => c.GroupName, this.GroupName.Value);
            group.CheckAndSet(x => x.DeviceId, this.DeviceIdList.Value.ToList());
            

            return group;
        }
        #endregion
    }
}

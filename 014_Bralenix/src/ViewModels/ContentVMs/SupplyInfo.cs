using System;
using System.Linq;
using Reactive.Bindings;
using Livet;

using Umbrella.Common.Data.Device;
using Umbrella.Common.Util;
using Umbrella.Common.Data.Log;

namespace Bralenix.ViewModels.ContentVMs
{
    public class SupplyInfo : Livet.ViewModel, IComparable
    {

        /// <summary>
        /// [m]/br_info_supplies_record.toner_ink_lifeでの残量
        /// </summary>
        public ReactiveProperty<int?> TonerInkLifeC { get; }
        public ReactiveProperty<int?> TonerInkLifeM { get; }
        public ReactiveProperty<int?> TonerInkLifeY { get; }
        public ReactiveProperty<int?> TonerInkLifeK { get; }

        /// <summary>
        /// [m]/br_info_supplies_record.cartridge_lifeでの残量
        /// </summary>
        public ReactiveProperty<int?> CartridgeLifeC { get; }
        public ReactiveProperty<int?> CartridgeLifeM { get; }
        public ReactiveProperty<int?> CartridgeLifeY { get; }
        public ReactiveProperty<int?> CartridgeLifeK { get; }

        /// <summary>
        /// [m]/br_info_supplies_record.sub_tank_lifeでの残量
        /// </summary>
        public ReactiveProperty<int?> SubTankLifeC { get; }
        public ReactiveProperty<int?> SubTankLifeM { get; }
        public ReactiveProperty<int?> SubTankLifeY { get; }
        public ReactiveProperty<int?> SubTankLifeK { get; }

        /// <summary>
        /// [MIBより取得する]残量（ToonerInkLifecなどの数値を計算したもの）が入る必要がある
        /// </summary>
        public ReactiveProperty<int?> TonerInkLevelC { get; }
        public ReactiveProperty<int?> TonerInkLevelM { get; }
        public ReactiveProperty<int?> TonerInkLevelY { get; }
        public ReactiveProperty<int?> TonerInkLevelK { get; }

        public ReactiveProperty<string> SupplyLevelCStatus { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> SupplyLevelMStatus { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> SupplyLevelYStatus { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> SupplyLevelKStatus { get; } = new ReactiveProperty<string>(string.Empty);

        public ReactiveProperty<int?> BrInfoSupplyType { get; }

        public bool IsMono { get; }

        public int CompareTo(Object obj)
        {
            SupplyInfo tonerInfo = obj as SupplyInfo;
            if (tonerInfo != null)
            {
                int ret = Sort(TonerInkLevelK.Value, tonerInfo.TonerInkLevelK.Value);
                if (ret != 0)
                {
                    return ret;
                }

                ret = Sort(TonerInkLevelC.Value, tonerInfo.TonerInkLevelC.Value);
                if (ret != 0)
                {
                    return ret;
                }

                ret = Sort(TonerInkLevelM.Value, tonerInfo.TonerInkLevelM.Value);
                if (ret != 0)
                {
                    return ret;
                }

                ret = Sort(TonerInkLevelY.Value, tonerInfo.TonerInkLevelY.Value);
                if (ret != 0)
                {
                    return ret;
                }
                ret = Sort(SubTankLifeK.Value, tonerInfo.SubTankLifeK.Value);

                if (ret != 0)
                {
                    return ret;
                }

                ret = Sort(SubTankLifeC.Value, tonerInfo.SubTankLifeC.Value);
                if (ret != 0)
                {
                    return ret;
                }

                ret = Sort(SubTankLifeM.Value, tonerInfo.SubTankLifeM.Value);
                if (ret != 0)
                {
                    return ret;
                }

                ret = Sort(SubTankLifeY.Value, tonerInfo.SubTankLifeY.Value);
                if (ret != 0)
                {
                    return ret;
                }
                return 0;
            }
            return 1;
        }
        public SupplyInfo(DeviceData dev)
        {
            TonerInkLifeC = new ReactiveProperty<int?>(dev.TonerInkLifeC);
            TonerInkLifeM = new ReactiveProperty<int?>(dev.TonerInkLifeM);
            TonerInkLifeY = new ReactiveProperty<int?>(dev.TonerInkLifeY);
            TonerInkLifeK = new ReactiveProperty<int?>(dev.TonerInkLifeK);

            CartridgeLifeC = new ReactiveProperty<int?>(dev.CartridgeLifeC);
            CartridgeLifeM = new ReactiveProperty<int?>(dev.CartridgeLifeM);
            CartridgeLifeY = new ReactiveProperty<int?>(dev.CartridgeLifeY);
            CartridgeLifeK = new ReactiveProperty<int?>(dev.CartridgeLifeK);

            SubTankLifeC = new ReactiveProperty<int?>(dev.SubTankLifeC);
            SubTankLifeM = new ReactiveProperty<int?>(dev.SubTankLifeM);
            SubTankLifeY = new ReactiveProperty<int?>(dev.SubTankLifeY);
            SubTankLifeK = new ReactiveProperty<int?>(dev.SubTankLifeK);

            BrInfoSupplyType = new ReactiveProperty<int?>(dev.BrInfoSupplyType);

            if (BrInfoSupplyType.Value == 0)
            {
                TonerInkLevelC = new ReactiveProperty<int?>(dev.TonerInkLifeC);
                TonerInkLevelM = new ReactiveProperty<int?>(dev.TonerInkLifeM);
                TonerInkLevelY = new ReactiveProperty<int?>(dev.TonerInkLifeY);
                TonerInkLevelK = new ReactiveProperty<int?>(dev.TonerInkLifeK);
            }
            else
            {
                TonerInkLevelC = new ReactiveProperty<int?>(dev.CartridgeLifeC);
                TonerInkLevelM = new ReactiveProperty<int?>(dev.CartridgeLifeM);
                TonerInkLevelY = new ReactiveProperty<int?>(dev.CartridgeLifeY);
                TonerInkLevelK = new ReactiveProperty<int?>(dev.CartridgeLifeK);
            }

            IsMono = this.TonerInkLevelC.Value == null && this.TonerInkLevelM.Value == null && this.TonerInkLevelY.Value == null;

            try
            {
                var tonerInkStatusDict = LogMibParser.ConvertStatus(LogMibParser.ValParser(dev.BrInfoMaintenanceHexString, true));
                tonerInkStatusDict.Keys.ToList().ForEach(key =>
                {
                    var supplyType = (SupplyLevelType)key;
                    switch (supplyType)
                    {
                        case SupplyLevelType.TonerInkC:
                            SupplyLevelCStatus.Value = tonerInkStatusDict[key];
                            break;
                        case SupplyLevelType.TonerInkM:
                            SupplyLevelMStatus.Value = tonerInkStatusDict[key];
                            break;
                        case SupplyLevelType.TonerInkY:
                            SupplyLevelYStatus.Value = tonerInkStatusDict[key];
                            break;
                        case SupplyLevelType.TonerInkK:
                            SupplyLevelKStatus.Value = tonerInkStatusDict[key];
                            break;
                        default:
                            return;
                    }
                });
            }
            catch (Exception e)
            {
                Umbrella.Common.Log.Logger.Debug(LogCategory.Function, e.Message);
            }

        }
        private int Sort(int? tonerInkVolumeA, int? tonerInkVolumeB)
        {
            if (tonerInkVolumeA == null)
            {
                tonerInkVolumeA = 0;
            }

            if (tonerInkVolumeB == null)
            {
                tonerInkVolumeB = 0;
            }

            if (tonerInkVolumeA > tonerInkVolumeB)
            {
                return 1;
            }
            else if (tonerInkVolumeA < tonerInkVolumeB)
            {
                return -1;
            }

            return 0;
        }
    }
}

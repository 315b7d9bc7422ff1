/*
 * Carries the display fields of one target item for a condition: its condition type, a smart
 * filter name with a group id, and device model, node, IP, MAC and serial values. Each text field
 * defaults to an empty string.
 */
using Livet;
using Reactive.Bindings;

namespace Bralenix.ViewModels
{
    public class TargetItemViewModel : ViewModel
    {        
        public ReactiveProperty<bool> IsEnable { get; } = new ReactiveProperty<bool>(true);
        public ReactiveProperty<string> SmartFilter { get; }
        public string SmartGroupId { get; }
        public ReactiveProperty<string> ModelName { get; }
        public ReactiveProperty<string> NodeName { get; }
        public ReactiveProperty<string> IpAddress { get; }
        public ReactiveProperty<string> MacAddress { get; }
        public ReactiveProperty<string> SerialNumber { get; }
        public ContentVMs.ConditionType TargetItemType { get; }
        /// <summary>
        /// IsEnable starts true. SmartGroupId and TargetItemType are fixed at construction, while
        /// the other text fields are bindable reactive properties.
        /// </summary>
        public TargetItemViewModel(ContentVMs.ConditionType conditionType, string smartName = "", string smartGroupId = "", string modelName = "", string nodeName = "", string IpAddress = "", string macAddress = "", string serialNumber = "")
        {
            TargetItemType = conditionType;
            SmartFilter = new ReactiveProperty<string>(smartName);
            SmartGroupId = smartGroupId;
            ModelName = new ReactiveProperty<string>(modelName);
            NodeName = new ReactiveProperty<string>(nodeName);
            // The parameter named IpAddress hides the property, so "this." is needed to assign the
            // property instead of the parameter.
            this.IpAddress = new ReactiveProperty<string>(IpAddress);
            MacAddress = new ReactiveProperty<string>(macAddress);
            SerialNumber = new ReactiveProperty<string>(serialNumber);
        }
    }
}

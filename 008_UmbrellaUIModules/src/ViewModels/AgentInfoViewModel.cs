/*
 * Wraps one setting item so that a list can show a connection status beside it. SetStatus writes
 * the private status property, and both Status and StatusMessage are derived from it and update on
 * each change.
 */
using UmbrellaUIModules.Common.Attributes;
using Livet;
using Reactive.Bindings;
using System.Reactive.Linq;
using Reactive.Bindings.Extensions;

namespace UmbrellaUIModules.ViewModels
{
    public class AgentInfoViewModel : ViewModel, ISettingInformation
    {
        public ISettingInformation AgentInfo { get; }

        public ReadOnlyReactiveProperty<string> StatusMessage { get; }

        public ReadOnlyReactiveProperty<AgentStatus> Status { get; }

        public override string ToString()
        {
            // Returns the wrapped item's text, so list duplicate checks that compare ToString
            // values treat this wrapper like the item itself.
            return AgentInfo?.ToString();
        }

        private ReactiveProperty<AgentStatus> _status { get; } = new ReactiveProperty<AgentStatus>(AgentStatus.NoData);

        public AgentInfoViewModel(ISettingInformation info)
        {
            this.AgentInfo = info;
            this.Status = _status.ToReadOnlyReactiveProperty(AgentStatus.NoData);
            this.StatusMessage = _status.Select(s => MessageIDAttributeHelper.GetMessageID(s)).ToReadOnlyReactiveProperty();
        }

        public void SetStatus(AgentStatus status)
        {
            this._status.Value = status;
        }
    }
}

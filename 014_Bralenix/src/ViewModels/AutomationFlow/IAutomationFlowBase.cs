/*
 * Contract for an automation flow part: an IsSet flag, typed access to its setting, and a check
 * returning success plus a message.
 */
using Reactive.Bindings;

namespace Bralenix.ViewModels.AutomationFlow
{
    internal interface IAutomationFlowBase
    {
        ReactiveProperty<bool> IsSet { get; }

        T GetSetting<T>();

        (bool isSucceed, string message) CheckSetting();
    }
}

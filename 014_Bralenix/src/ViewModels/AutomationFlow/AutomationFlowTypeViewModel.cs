/*
 * Backs a dialog that asks whether to run an automation flow. The accept and cancel commands
 * record the choice in a private flag and close the window passed to the constructor, and the
 * caller then reads GetResult.
 */
using System;
using System.Windows;
using Reactive.Bindings;

namespace Bralenix.ViewModels.AutomationFlow
{
    internal class AutomationFlowTypeViewModel : Livet.ViewModel
    {
        private bool _isAccept;
        public ReactiveProperty<AutomationFlowMode> AutomationFlowType { get; } =
            new ReactiveProperty<AutomationFlowMode>(AutomationFlowMode.AutomationFlow);

        public ReactiveCommand AcceptCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        public AutomationFlowTypeViewModel(Window aftDialog)
        {
            CancelCommand.Subscribe(_ =>
            {
                _isAccept = false;
                aftDialog.Close();
            });

            AcceptCommand.Subscribe(_ =>
            {
                _isAccept = true;
                aftDialog.Close();
            });
        }

        /// <summary>
        /// Read this after the dialog closes. The second value is true only when the selected mode
        /// equals SetPwdForUnConfiguredDev.
        /// </summary>
        public (bool IsAccept, bool IsAutomationFlow) GetResult()
        {
            return (_isAccept, AutomationFlowType.Value == AutomationFlowMode.SetPwdForUnConfiguredDev);
        }
    }
}

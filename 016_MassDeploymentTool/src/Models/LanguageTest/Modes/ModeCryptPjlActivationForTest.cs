/*
 * Swaps the Crypt PJL activation step for an injected function, so the mode can run on canned
 * per-device results while its completion handler passes straight to the base.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models.LanguageTest.Modes
{
    internal class ModeCryptPjlActivationForTest : ModeCryptPjlActivation
    {
        public ModeCryptPjlActivationForTest(
            Action<IEnumerable<Tuple<SettingProfile, ResultType>>> OnApplySettingCompleted,
            Func<Action<UmbrellaCallbackResult>, IEnumerable<DeviceData>, Task> languageTestFunction)
            : base(OnApplySettingCompleted)
        {
            LanguageTestFunction = languageTestFunction;
        }

        /// <summary>
        /// Set once in the constructor, typically from CreateTestFunc.
        /// </summary>
        private Func<Action<UmbrellaCallbackResult>, IEnumerable<DeviceData>, Task> LanguageTestFunction { get; }

        /// <summary>
        /// Config and cancellation token are ignored; each result the function reports is forwarded
        /// to callbackAction, and the returned task is the function's own.
        /// </summary>
        protected override Task CryptPjlActivationAsync(Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<DeviceData> deviceData, ConfigurationControl config, CancellationToken cancellationToken)
        {
            return LanguageTestFunction(r => callbackAction(r), deviceData);
        }
    }
}

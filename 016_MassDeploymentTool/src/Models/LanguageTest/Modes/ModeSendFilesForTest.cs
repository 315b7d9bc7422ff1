/*
 * Swaps the file-sending step for an injected function that works on the devices found inside the
 * given setting profiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models.LanguageTest.Modes
{
    internal class ModeSendFilesForTest : ModeSendFiles
    {
        public ModeSendFilesForTest(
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

        protected override Task SendFilesAsync(Action<UmbrellaCallbackResult> callbackAction,
            IEnumerable<SettingProfile> profiles, CancellationToken cancellationToken)
        {
            // A null profile, a null Profile or a null Device is dropped, so such entries get no
            // callback; the filter is lazy and is re-run each time the function enumerates it.
            return LanguageTestFunction(r => callbackAction(r), profiles.Select(p => p?.Profile?.Device).Where(p => p != null));
        }
    }
}

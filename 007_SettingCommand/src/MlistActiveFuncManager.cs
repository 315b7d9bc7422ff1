/*
 * Looks up which functions are activated on the devices listed in a set of profiles, and reports a
 * result for each profile. Execute marks every profile as under setting, resolves each one to a
 * device with SearchDevice and drops the ones not found. It passes the found devices to
 * ExitIfDuplicateDevices, then makes one blocking call to LightSolutionMain for all of them. If
 * that call fails, every paired profile gets LongError. Otherwise each returned device is matched
 * back to its profile by MachineId, and that profile gets the function text and a Result or
 * LongError notification.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.OAuth;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Deployment;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.PF.BusinessLogic.LightSolution;
using Umbrella.PF.BusinessLogic.Password;
using Umbrella.PF.Control.Deploy;
using static Umbrella.PF.BusinessLogic.Deploy.Mapply.McommonProfileManager;

namespace SettingCommand
{
    public class MlistActiveFuncManager : McommonManager
    {
        /// <summary>
        /// Returns false whatever option is passed.
        /// </summary>
        protected override bool IsSpecifiedOutputDir(IMultiCommonOption option)
        {
            return false;
        }

        public void Execute(List<MlistActiveFuncProfile> profiles, LightSolutionMain lightSolutionMain)
        {
            if (profiles == null)
            {
                throw new ArgumentNullException(nameof(profiles));
            }
            if (lightSolutionMain == null)
            {
                throw new ArgumentNullException(nameof(lightSolutionMain));
            }

            var pairs = new List<(MlistActiveFuncProfile, DeviceData)>();
            profiles.ForEach(profile =>
            {
                OnNotify(profile, CallbackResult.UnderSetting);
                // The second value of the device tuple is discarded, because listing functions
                // does not depend on it.
                var (isFounded, (device, _)) = SearchDevice(profile, Program.configuration);
                if (isFounded)
                {
                    pairs.Add((profile, device));
                }
            });

            ExitIfDuplicateDevices(pairs.Select(pair => pair.Item2));

            // Result blocks until the asynchronous call finishes, so Execute stays synchronous.
            var (f, devices) = lightSolutionMain.GetActivatedLightSolutionFunction(pairs.Select(pair => pair.Item2).ToList(), Program.configuration).Result;
            if (!f)
            {
                pairs.ForEach(pair =>
                {
                    OnNotify(pair.Item1, CallbackResult.LongError);
                });
                return;
            }

            devices.ForEach(device =>
            {
                // First throws if no pair has the device's MachineId.
                var profile = pairs.First(pair => device.MachineId == pair.Item2.MachineId).Item1;
                // When a device reports null for its activated functions, the detail falls back to
                // the NO_FUNCTIONS_ACTIVATED resource text.
                profile.ResultObject.ResultDetail = device.ActivatedFunctions ?? Resources.Resources.NO_FUNCTIONS_ACTIVATED;
                // The detail is written before notifying, so MlistActiveFuncProfile.OnNotify can
                // restore it after the base handling.
                OnNotify(profile, device.ActivatedFunctionsUpdated ? CallbackResult.Result : CallbackResult.LongError);
            });

        }
    }
}

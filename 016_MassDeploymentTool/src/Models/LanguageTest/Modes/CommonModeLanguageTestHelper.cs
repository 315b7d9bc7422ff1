/*
 * Builds a test function that reports made-up per-device callback results instead of doing real
 * work, so any deployment mode can be driven without devices. The function runs on a worker thread
 * and chooses results by device count. One device gets Success. Two devices get Success, then
 * FailToInvalidUserInfo. Any other count walks through the values from GetCallbackResults in
 * order, and the remaining devices get Success. Subclasses only supply the mode name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;

namespace MassDeploymentTool.Models.LanguageTest.Modes
{
    internal abstract class CommonModeLanguageTestHelper : IModeLanguageTestHelper
    {
        public CommonModeLanguageTestHelper(string modeName)
        {
            this.ModeName = modeName;
        }

        public string ModeName { get; }

        /// <summary>
        /// Nothing runs until the returned delegate is invoked; each call starts a new Task.Run,
        /// the callbacks fire on that worker thread, and the task completes after the last
        /// callback.
        /// </summary>
        public System.Func<System.Action<UmbrellaCallbackResult>, IEnumerable<DeviceData>, Task> CreateTestFunc()
        {
            return (callback, devices) =>
            {
                return Task.Run(() =>
                {
                    // The device sequence is counted here and enumerated again below, so a lazy
                    // sequence is evaluated several times.
                    var total = devices.Count();
                    switch (total)
                    {
                        case 1:
                            callback(new UmbrellaCallbackResult()
                            {
                                Result = CallbackResult.Success,
                                MachineId = devices.First().MachineId,
                            });
                            break;

                        case 2:
                            callback(new UmbrellaCallbackResult()
                            {
                                Result = CallbackResult.Success,
                                MachineId = devices.First().MachineId,
                            });
                            callback(new UmbrellaCallbackResult()
                            {
                                Result = CallbackResult.FailToInvalidUserInfo,
                                MachineId = devices.ElementAt(1).MachineId,
                            });
                            break;

                        default:
                            // This branch also covers zero devices, where Take and Skip yield
                            // nothing and no callback fires; with 3 listed results and 5 devices,
                            // devices 0–2 get those results in order and devices 3–4 get Success.
                            var succeeded = GetCallbackResults().Count;
                            devices.Take(succeeded).Select((d, i) => new UmbrellaCallbackResult()
                            {
                                MachineId = d.MachineId,
                                Result = GetCallbackResults()[i],
                            }).ToList().ForEach(r => callback(r));
                            devices.Skip(succeeded).Select(d => new UmbrellaCallbackResult()
                            {
                                MachineId = d.MachineId,
                                Result = CallbackResult.Success,
                            }).ToList().ForEach(r => callback(r));
                            break;
                    }
                });
            };
        }

        /// <summary>
        /// Returns every CallbackResult value in declaration order except FailToInvalidUserInfo; it
        /// is called again for each device, and an override changes which results are cycled
        /// through.
        /// </summary>
        protected virtual List<CallbackResult> GetCallbackResults()
        {
            return System.Enum.GetValues(typeof(CallbackResult))
                .OfType<CallbackResult>()
                .Where(c => c != CallbackResult.FailToInvalidUserInfo)
                .ToList();
        }
    }
}

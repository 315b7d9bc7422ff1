/*
 * Looks up one device by running a discovery pass whose target section is rebuilt from the
 * caller's identification options. The public SearchDeviceAsync deep-copies the configuration,
 * enables one transport chosen in priority order (USB or model name, IP, MAC, node name, serial),
 * builds filter predicates, and passes both to the private overload. That overload keeps the
 * device that passes every predicate and cancels discovery. Any exception gives (null, false), and
 * the bool reports whether the node name was the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Deployment;
using Umbrella.Common.Util;
using Umbrella.PF.BusinessLogic.Discovery;

namespace Umbrella.PF.BusinessLogic.Deploy.Mapply
{
    public class DeviceDataCreator
    {
        public async Task<(DeviceData, bool)> SearchDeviceAsync(DeviceIdentificationOption options, ConfigurationControl configuration)
        {
            try
            {
                (var config, var useNodeName, var conditions) = CreateConfigAndCondition(options, configuration);
                // If no discovered device matched, device is null, so assigning a password below
                // throws and the catch returns (null, false).
                var device = await SearchDeviceAsync(config, conditions).ConfigureAwait(true);

                if (options is IPasswordOption passwordOption)
                {
                    // An empty password is stored as null rather than as an empty string.
                    device.DevicePassword = !string.IsNullOrEmpty(passwordOption.Password) ? passwordOption.Password : null;
                }

                return (device, useNodeName);
            }
            catch
            {
                return (null, false);
            }
        }
        private async Task<DeviceData> SearchDeviceAsync(ConfigurationControl config, IEnumerable<Func<DeviceData, bool>> deviceDataConditions)
        {
            using var cancel = new CancellationTokenSource();
            DeviceData deviceData = null;
            var discovery = new Discovery.Discovery();
            await discovery.DiscoverDeviceAsync(
                d =>
                {
                    // Discovery may invoke this callback concurrently, so the lock makes the
                    // predicate check and the assignment a single step per device.
                    lock (this)
                    {
                        if (deviceDataConditions.All(c=>c(d)))
                        {
                            deviceData = d;
                            // Signals the token passed to discovery so the search can end once a
                            // match is found.
                            cancel.Cancel();
                        }
                    }
                },
                config,
                cancel.Token).ConfigureAwait(true);
            // Stays null when no callback saw a device that passed all the conditions.
            return deviceData;
        }

        private static (ConfigurationControl, bool, IEnumerable<Func<DeviceData, bool>>) CreateConfigAndCondition(DeviceIdentificationOption options, ConfigurationControl configuration)
        {
            var config = CreateEmptyConfigurationControl(configuration);

            // USB takes priority, so a model name selects USB search even when an IP, MAC or node
            // name is also given.
            if (options.Usb || !string.IsNullOrEmpty(options.ModelName))
            {
                config.SectionDeviceTarget.EnableUsb = true;
                var conditions = new List<Func<DeviceData, bool>>();

                if (!string.IsNullOrEmpty(options.ModelName))
                {
                    // Case-sensitive substring match, so an option of "ABC" matches a model named
                    // "ABC-100".
                    conditions.Add(d => d.ModelName.Contains(options.ModelName));
                }
                if (!string.IsNullOrEmpty(options.SerialNumber))
                {
                    conditions.Add(d => d.Serial == options.SerialNumber);
                }
                // With no filters, any device found over USB is accepted.
                if (!conditions.Any())
                {
                    conditions.Add(_ => true);
                }
                return (config, false, conditions);
            }
            else if ((!string.IsNullOrEmpty(options.IpAddress)))
            {
                // For an invalid address no transport is enabled, yet an accept-all condition is
                // still returned.
                if(IpUtil.IsValidIpAddress(options.IpAddress, options.UseIpv6))
                {
                    config.SectionDeviceTarget.EnableUnicast = true;
                    config.SectionDeviceTarget.CheckAndSet(s => s.UnicastAddresses, new List<string> { options.IpAddress });
                }
                return (config, false, new Func<DeviceData, bool>[] { _ => true });
            }
            else if (!string.IsNullOrEmpty(options.MacAddress))
            {
                config.SectionDeviceTarget.EnableBroadcast = true;
                // The option is uppercased and both sides map ':' to '-', so "aa:bb" and a
                // device's "AA-BB" compare equal, but the device's MAC is not uppercased.
                return (
                    config,
                    false,
                    new Func<DeviceData, bool>[] { d => d.MacAddress.Replace(':', '-') == options.MacAddress.ToUpperInvariant().Replace(':', '-') });
            }
            else if (!string.IsNullOrEmpty(options.NodeName))
            {
                config.SectionDeviceTarget.EnableUnicast = true;
                config.SectionDeviceTarget.CheckAndSet(s => s.UnicastAddresses, new List<string> { options.NodeName });
                // True tells the caller that the node name was used as the unicast target.
                return (config, true, new Func<DeviceData, bool>[] { _ => true });
            }
            else if (!string.IsNullOrEmpty(options.SerialNumber))
            {
                config.SectionDeviceTarget.EnableBroadcast = true;
                return (config, false, new Func<DeviceData, bool>[] { d => d.Serial == options.SerialNumber });
            }
            throw new Exception();
        }

        private static ConfigurationControl CreateEmptyConfigurationControl(ConfigurationControl configuration)
        {
            // Copying keeps the caller's configuration unchanged; clearing all transports leaves
            // only the one chosen above enabled.
            var config = configuration.DeepCopyTo();
            config.SectionDeviceTarget = new ConfigurationSectionDeviceTarget
            {
                EnableUsb = false,
                EnableBroadcast = false,
                EnableUnicast = false,
                EnableSolvadex = false
            };
            return config;
        }
    }
}

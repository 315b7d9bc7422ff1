using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Util;
using Umbrella.PF.Control.Snmp;
using Umbrella.PF.Protocol.Phoenix;
using Umbrella.PF.Protocol.Phoenix.CertificateDetailByPhoenix;
using Umbrella.PF.Protocol.Phoenix.Phoenix;

namespace Umbrella.PF.Control.Phoenix
{
    /// <summary>
    ///     Class for Phoenix functions.
    /// </summary>
    public static class PhoenixFunction
    {
        /// <summary>
        ///     Set MIB item(s) via phoenix.
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="devicePassword">The password for the target device</param>
        /// <param name="mib">The MIB item(s) to set</param>
        /// <returns>A tuple containing the result class that contains the result as well as a list that contains the status of the setting for each item if there is an incomplete result, or an empty list if there is a complete result or if an exception occurs.</returns>
        public static async Task<(CallbackResult, List<MibStatusCode>)> MibSetAsync(string address, string devicePassword,
            List<Mib> mib)
        {
            // Every call in this class authenticates as the fixed user "admin", so the password
            // arguments are always the admin password of the device.
            using var phoenixClient = new MibViaPhoenix("admin", devicePassword);
            // All items go out in a single request, so the device receives them together rather
            // than as separate calls.
            var request = new Request { Items = mib };
            return await phoenixClient.PostMibAsync(address, request).ConfigureAwait(false);
        }

        /// <summary>
        ///     Change device password via phoenix.
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="oldPassword">The current password of the device</param>
        /// <param name="newPassword">The new password to be set</param>
        /// <returns>The result of the password change</returns>
        public static async Task<CallbackResult> ChangePasswordAsync(string address, string oldPassword,
            string newPassword)
        {
            var mib = new List<Mib>
            {
                new StringMib
                {
                    Key = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.8.2.1.0",
                    Value = newPassword
                }
            };
            // Authentication uses the current password while the new one is the value being
            // written; the per-item status list is dropped, so a partial failure is reported only
            // through the returned result.
            var (result, _) = await MibSetAsync(address, oldPassword, mib).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        ///     Set initial password of the device.
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="newPassword">The password to be set</param>
        /// <returns>The result of the password change</returns>
        public static async Task<CallbackResult> ChangeInitialPasswordAsync(string address, string newPassword)
        {
            // Unlike the other calls, no user name or current password is passed, because this
            // path sets the first password of a device that has none configured yet.
            using var client = new Umbrella.PF.Protocol.Phoenix.InitAdmin.InitAdmin();
            return await client.ChangeInitialPasswordAsync(address, newPassword).ConfigureAwait(false);
        }

        /// <summary>
        ///     Validate device password.
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="password">The password of the device</param>
        /// <returns>The result of the password validation</returns>
        public static async Task<bool?> ValidatePasswordAsync(string address, string password)
        {
            using var client = new CertificateByPhoenix("admin", password);
            // The null case of the nullable result is passed through unchanged, so callers must
            // treat it as distinct from true and false.
            return await client.CertificateAsync(address).ConfigureAwait(false);
        }

        /// <summary>
        ///     Get certification information.
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="password">The password of the device</param>
        /// <param name="certificateType">The type of the certificate</param>
        /// <returns>XML string containing the certificate information</returns>
        public static async Task<(string, HttpStatusCode)> GetCertificationInfoAsync(
            string address,
            string password,
            CertificateType certificateType = CertificateType.DevCert)
        {
            using var client = new CertificationInfoByPhoenix("admin", password);
            return await client.GetCertInfoAsync(address, certificateType).ConfigureAwait(false);
        }

        /// <summary>
        ///     Get Device Certification Content.
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="password">The password of the device</param>
        /// <param name="entryIdx">Index</param>
        /// <returns>XML string containing the Device Certification Content</returns>
        public static async Task<(string, HttpStatusCode)> GetDevCertContentAsync(string address, string password,
            int entryIdx)
        {
            using var client = new DevCertContentByPhoenix("admin", password);
            return await client.GetDevCertContentAsync(address, entryIdx).ConfigureAwait(false);
        }

        /// <summary>
        ///     Set Certificate JOB.
        /// </summary>
        /// <param name="json">The target device json</param>
        /// <param name="address">The target device address</param>
        /// <param name="password">The password for the target device</param>
        /// <param name="certJobType">The type of Certificate JOB</param>
        /// <returns>JSON string, etag included</returns>
        public static async Task<(string, HttpStatusCode)> SendCertJobJsonAsync(
            string json,
            string address,
            string password,
            CertJobType certJobType)
        {
            using var client = new CertJobByPhoenix("admin", password);
            return await client.SendCertJobJsonAsync(json, address, certJobType).ConfigureAwait(false);
        }

        /// <summary>
        ///     Get LM user data information
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="password">The password of the device</param>
        /// <returns>XML string containing the device data</returns>
        public static async Task<(string, HttpStatusCode)> GetLmUserDataInfoAsync(string address,
            string password)
        {
            using var client = new LmUserDataInfoByPhoenix("admin", password);
            return await client.GetLmUserDataInfoAsync(address).ConfigureAwait(false);
        }

        /// <summary>
        ///     Request device to reset LM user data
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="password">The password of the device</param>
        /// <returns>Request result</returns>
        public static async Task<bool?> ResetLmUserDataAsync(string address, string password)
        {
            using var client = new ResetLmUserDataByPhoenix("admin", password);
            return await client.ResetLmUserDataAsync(address).ConfigureAwait(false);
        }

        /// <summary>
        ///     Set network settings for the device.
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="newIpAddress">IP address to be set</param>
        /// <param name="subnetMask">Subnet mask to be set</param>
        /// <param name="gateway">Gateway to be set</param>
        /// <param name="ipMethod">Method of IP that will be set</param>
        /// <param name="nodeName">Node name to be set</param>
        /// <param name="location">Location to be set</param>
        /// <param name="contact">Contact to be set</param>
        /// <param name="charset">Character set of location and contact</param>
        /// <param name="password">The device password</param>
        /// <returns>The result of the network settings change</returns>
        public static async Task<CallbackResult> SetNetworkSettingAsync(
            string address,
            string newIpAddress,
            string subnetMask,
            string gateway,
            int? ipMethod,
            string nodeName,
            string location,
            string contact,
            CharsetRfc3808 charset,
            string password)
        {
            // Only arguments that are not null become entries, so a null argument leaves the
            // matching device setting untouched, while an empty string is still sent and
            // overwrites it.
            var mib = new List<Mib>();

            if (newIpAddress != null)
            {
                mib.Add(new StringMib
                {
                    Key = "1.3.6.1.4.1.1240.2.3.4.5.2.3.0",
                    Value = newIpAddress
                });
            }

            if (subnetMask != null)
            {
                mib.Add(new StringMib
                {
                    Key = "1.3.6.1.4.1.1240.2.3.4.5.2.4.0",
                    Value = subnetMask
                });
            }

            if (gateway != null)
            {
                mib.Add(new StringMib
                {
                    Key = "1.3.6.1.4.1.1240.2.3.4.5.2.5.0",
                    Value = gateway
                });
            }

            // ipMethod is nullable so that "do not change" can be told apart from any real method
            // value, including zero.
            if (ipMethod != null)
            {
                mib.Add(new IntMib
                {
                    Key = "1.3.6.1.4.1.1240.2.3.4.5.2.6.0",
                    Value = (int)ipMethod
                });
            }

            if (nodeName != null)
            {
                mib.Add(new StringMib
                {
                    Key = "1.3.6.1.2.1.1.5.0",
                    Value = nodeName
                });
            }

            // Location and contact are sent as hex-encoded bytes in the given charset rather than
            // as plain strings, so characters outside ASCII keep their encoding; node name is sent
            // as a plain string.
            if (location != null)
            {
                mib.Add(new HexMib
                {
                    Key = "1.3.6.1.2.1.1.6.0",
                    Value = MibUtil.ConvStringToHexStringByPcEncoding(location, charset)
                });
            }

            if (contact != null)
            {
                mib.Add(new HexMib
                {
                    Key = "1.3.6.1.2.1.1.4.0",
                    Value = MibUtil.ConvStringToHexStringByPcEncoding(contact, charset)
                });
            }

            // When every argument is null no request is sent at all and the call reports success.
            if (!mib.Any()) return CallbackResult.Success;

            var (result, _) = await MibSetAsync(address, password, mib).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        ///     Set online registration settings
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="devicePassword">The target device password</param>
        /// <param name="pinCode">The pin code for online registration to be set</param>
        /// <param name="charset">Character set of the pin code</param>
        /// <param name="proxy">Proxy settings</param>
        /// <returns>The result of setting the online registration settings</returns>
        public static async Task<CallbackResult> SetBrotherOnlineRegistrationSettingsAsync(
            string address,
            string devicePassword,
            string pinCode,
            CharsetRfc3808 charset,
            Umbrella.Common.Data.BrotherOnlineRegistration.ProxySettings proxy)
        {
            var mib = new List<Mib>();

            // A null proxy leaves all proxy settings unchanged; a proxy that is present always
            // writes the enable flag, either 1 or 0.
            if (proxy is not null)
            {
                if (proxy.Enable)
                {
                    mib.Add(new IntMib
                    {
                        Key = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.2.0",
                        Value = 1
                    });

                    // The server, user name and password entries are written only when present,
                    // but the port is always written while the proxy is enabled, so a zero port
                    // overwrites any existing one.
                    if (proxy.Server is not null)
                    {
                        mib.Add(new StringMib
                        {
                            Key = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.12.1.3.1",
                            Value = proxy.Server
                        });
                    }

                    mib.Add(new IntMib
                    {
                        Key = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.12.1.4.1",
                        Value = proxy.Port
                    });

                    if (proxy.Username is not null)
                    {
                        mib.Add(new StringMib
                        {
                            Key = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.12.1.5.1",
                            Value = proxy.Username
                        });
                    }

                    if (proxy.Password is not null)
                    {
                        mib.Add(new StringMib
                        {
                            Key = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.12.1.6.1",
                            Value = proxy.Password
                        });
                    }
                }
                else
                {
                    // When the proxy is disabled, only the flag is cleared and the stored server,
                    // port and credentials are left as they are.
                    mib.Add(new IntMib
                    {
                        Key = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.2.0",
                        Value = 0
                    });
                }
            }

            // Unlike the other values, an empty pin code is skipped as well as a null one, so the
            // pin code cannot be cleared through this method.
            if (!string.IsNullOrEmpty(pinCode))
            {
                mib.Add(new StringMib
                {
                    Key = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.21.0",
                    Value = pinCode
                });
            }

            // With no proxy and no pin code there is nothing to send, and success is returned
            // without contacting the device.
            if (!mib.Any()) return CallbackResult.Success;

            var (result, _) = await MibSetAsync(address, devicePassword, mib).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        ///     Send a reboot command to the device via phoenix.
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="devicePassword">The target device password</param>
        /// <param name="config">The SNMP connection settings</param>
        /// <returns>The result of the reboot command</returns>
        public static async Task<CallbackResult> DeviceRebootAsync(string address, string devicePassword,
            SnmpConfig config)
        {
            // The config parameter is not used here; the command goes through MibSetAsync over
            // phoenix only.
            var mib = new List<Mib>
            {
                new IntMib
                {
                    // The key and value are sent exactly as given; changing either changes which
                    // device action is triggered.
                    Key = "1.3.6.1.4.1.1240.2.3.4.2.3.0",
                    Value = 21930
                }
            };
            var (result, _) = await MibSetAsync(address, devicePassword, mib).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        ///     Send a network reset command to the device via phoenix.
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="devicePassword">The target device password</param>
        /// <param name="config">The SNMP connection settings</param>
        /// <returns>The result of the network reset command</returns>
        public static async Task<CallbackResult> NetworkResetAsync(string address, string devicePassword,
            SnmpConfig config)
        {
            // As with reboot, config is ignored and the fixed key and value are passed through
            // MibSetAsync.
            var mib = new List<Mib>
            {
                new IntMib
                {
                    Key = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.4.1.4.0",
                    Value = 23205
                }
            };
            var (result, _) = await MibSetAsync(address, devicePassword, mib).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        ///     Set CustomUi write lock function on or off.
        /// </summary>
        /// <param name="address">The target device address</param>
        /// <param name="devicePassword">The target device password</param>
        /// <param name="bWriteLockOn">The statement if CustomUi write lock is on</param>
        /// <param name="writeLockPassword">The password to set CustomUi write lock</param>
        /// <returns>The result of the write lock setting</returns>
        public static async Task<CallbackResult> SetCustomUiWriteLockAsync(string address, string devicePassword,
                                                                           bool bWriteLockOn, string writeLockPassword)
        {
            var mib = new List<Mib>
            {
                new StringMib
                {
                    // Turning the lock on and turning it off write to two different keys, and both
                    // take the write-lock password as their value.
                    Key   = bWriteLockOn
                                ? "1.3.6.1.4.1.2435.2.4.3.2435.5.55.4.0"
                                : "1.3.6.1.4.1.2435.2.4.3.2435.5.55.5.0",
                    Value = writeLockPassword
                }
            };
            var (result, failItems) = await MibSetAsync(address, devicePassword, mib).ConfigureAwait(false);
            // A per-item InvalidArgument status is reported as AccessDenied and takes precedence
            // over the overall result; in every other case the overall result is returned
            // unchanged.
            return failItems.Contains(MibStatusCode.InvalidArgument)
                       ? CallbackResult.AccessDenied
                       : result;
        }
    }
}

/*
 * Talks to network devices over SNMP. Most methods open their own SnmpManagerWrapper from the
 * passed SnmpConfig, send Get or Set requests to fixed OIDs, and turn the integer status (0 means
 * success) and the returned OidData into a CallbackResult, a tuple or a raw code. Password checks
 * and changes build challenge–response payloads from SHA-1, random bytes and AES, then send them
 * hex-encoded as octet strings. Several text values are re-encoded to match the device's character
 * set first. Polling helpers repeat Gets, with a new client for each attempt, until a reboot or
 * readiness is seen or time runs out. The class keeps no fields, so no state is shared between
 * calls.
 */
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Log;
using Umbrella.Common.Util;
using Umbrella.PF.Protocol.Snmp;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Update.Device;
using Umbrella.Common.Data.BrotherOnlineRegistration;
using System.Security.Cryptography;
using System.IO;
using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Umbrella.PF.Control.Snmp
{
    /// <summary>
    /// Class that executes SNMP application work.
    /// </summary>
    public static class SnmpApplication
    {
        /// <summary>
        /// Check the busy status of device.
        /// </summary>
        /// <param name="address">IP Address</param>
        /// <param name="config">SNMP information</param>
        /// <returns>CallbackResult</returns>
        public static async Task<CallbackResult> IsDeviceBusyAsync(string address, SnmpConfig config)
        {
            using (var client = new SnmpManagerWrapper(config))
            {
                // A single Get returns both the status code and the value; the value is only read
                // after the status check below, because a failed request is not expected to carry
                // a usable value.
                var (res, busy) = await client.Get(address, "1.3.6.1.4.1.11.2.3.9.1.1.2.14.0").ConfigureAwait(false);

                // Any non-zero status ends the check before the busy value is looked at, so a
                // failed read is never taken as "not busy".
                if (res != 0)
                {
                    switch (res)
                    {
                        // These four negative codes are grouped and reported as SNMPv3 security
                        // errors with CallbackResult.SnmpNg. Every other non-zero code falls to
                        // the default branch and becomes DeviceBusyCheckFailError, so callers can
                        // tell a credential problem from an unreachable device.
                        case -106:
                        case -105:
                        case -103:
                        case -101:
                            Logger.Error(LogCategory.Snmp, $"Device busy check: SNMPv3 Security Error (Address = {address}, Error = {res})");
                            return CallbackResult.SnmpNg;

                        default:
                            Logger.Error(LogCategory.Snmp, $"Device busy check: Connection Error (Address = {address})");
                            return CallbackResult.DeviceBusyCheckFailError;
                    }
                }

                // Any non-zero integer counts as busy; only exactly 0 gives Ok. For example, a
                // value of 1 or 3 both return DeviceBusy. The cast assumes IntValue holds a value
                // whenever the status was 0.
                if ((int)busy.IntValue != 0)
                {
                    Logger.Error(LogCategory.Snmp, $"Device busy check: Device is busy (Address = {address})");
                    return CallbackResult.DeviceBusy;
                }
                else
                {
                    return CallbackResult.Ok;
                }
            }
        }

        /// <summary>
        /// Judgment as to whether the serial number matched.
        /// </summary>
        /// <param name="address">IP Address</param>
        /// <param name="serial">Serial Number</param>
        /// <param name="config">SNMP information</param>
        /// <returns>Process result</returns>
        public static async Task<(bool Match, int Response)> IsDeviceSerialMatchAsync(
            string address,
            string serial,
            SnmpConfig config)
        {
            using (var client = new SnmpManagerWrapper(config))
            {
                // The serial number is read as one octet-string value from the device; the
                // comparison below is made against its Ostring form.
                var (res, response) = await client.Get(address, "1.3.6.1.2.1.43.5.1.1.17.1").ConfigureAwait(false);

                if (res != 0)
                {
                    // On failure Match is false and Response carries the non-zero status. When
                    // Response is 0 and Match is false, the read succeeded but the serial differs,
                    // so callers can separate a mismatch from a communication error.
                    return (false, res);
                }

                // Plain string equality, so the comparison is case-sensitive and exact: "ABC123"
                // and "abc123" do not match, and neither does a value with trailing spaces.
                return (serial == response.Ostring, res);
            }
        }

        /// <summary>
        /// Convert character code according to the local settings of the printer.
        /// </summary>
        /// <param name="address">IP Address</param>
        /// <param name="org">Origin string</param>
        /// <param name="config">SNMP information</param>
        /// <returns>Converted string.If conversion fails, it returns null.</returns>
        public static async Task<string> ConvertLocalCharsetStringsAsync(string address, string org, SnmpConfig config)
        {
            using (var client = new SnmpManagerWrapper(config))
            {
                // First step of a two-step lookup: this Get returns an integer that picks the row
                // of a second table on the device. That row holds the device's character-set code.
                var lcidTuple = await client
                    .Get(address, "1.3.6.1.2.1.43.5.1.1.2.1")
                    .ConfigureAwait(false);

                if (lcidTuple.Item1 != 0)
                {
                    // If the first Get fails, there is no row to look up, so conversion is
                    // abandoned and null is returned without logging.
                    return null;
                }

                // The integer from the first Get becomes the last OID component. For example, a
                // returned value of 3 gives "1.3.6.1.2.1.43.7.1.1.4.1.3".
                string charsetOid = "1.3.6.1.2.1.43.7.1.1.4.1" +
                                    string.Format(".{0}", lcidTuple.Item2.IntValue);

                var charsetTuple = await client.Get(address, charsetOid).ConfigureAwait(false);
                if (charsetTuple.Item1 == 0)
                {
                    // MibUtil maps the returned text to a CharsetRfc3808 value, which then drives
                    // how org is converted for the device.
                    CharsetRfc3808 code = MibUtil.GetCharCode(charsetTuple.Item2.StringValue);
                    return MibUtil.ConvLocalizationCharsetStringByDeviceEncoding(org, code);
                }
            }

            // Reached when the second Get fails, so any failure in either step gives null.
            return null;
        }

        /// <summary>
        /// Convert character code according to the local settings of the printer.
        /// </summary>
        public static async Task<byte[]> ConvertLocalCharsetByteAsync(string address, string org, SnmpConfig config)
        {
            // Same two-step charset lookup as ConvertLocalCharsetStringsAsync, but it returns
            // encoded bytes instead of a string and logs a trace line for each failed Get.
            // Password handling in ConfirmPasswordAsync depends on this byte form.
            using (var client = new SnmpManagerWrapper(config))
            {
                var lcidTuple = await client
                    .Get(address, "1.3.6.1.2.1.43.5.1.1.2.1")
                    .ConfigureAwait(false);

                if (lcidTuple.Item1 != 0)
                {
                    Logger.Trace(
                        LogCategory.Snmp,
                        $"Snmp error (oid : 1.3.6.1.2.1.43.5.1.1.2.1, address : {address})");
                    return null;
                }

                // Builds the row OID the same way as the string variant: the integer read above is
                // appended as ".N" to the table base.
                string charsetOid = "1.3.6.1.2.1.43.7.1.1.4.1" +
                                    string.Format(".{0}", lcidTuple.Item2.IntValue);

                var charsetTuple = await client.Get(address, charsetOid).ConfigureAwait(false);
                if (charsetTuple.Item1 == 0)
                {
                    CharsetRfc3808 code = MibUtil.GetCharCode(charsetTuple.Item2.StringValue);
                    // MibUtil.ConvStringByCharset produces the raw bytes of org in the device's
                    // charset. Callers hash these bytes or send them hex-encoded, so the encoding
                    // must match what the device itself uses.
                    return MibUtil.ConvStringByCharset(org, code);
                }

                // Only reached after a failed second Get; the method then falls through to return
                // null.
                Logger.Trace(LogCategory.Snmp, $"Snmp error (oid : {charsetOid}, address : {address})");
            }

            return null;
        }

        /// <summary>
        /// Get local information from device
        /// </summary>
        private static async Task<CharsetRfc3808> GetLocalCharsetAsync(string address, SnmpConfig config)
        {
            // Performs the same two Gets as the conversion methods but returns only the charset.
            // CharsetRfc3808.None stands for a failure at either step instead of null.
            using (var client = new SnmpManagerWrapper(config))
            {
                var (lcidRes, lcid) = await client
                    .Get(address, "1.3.6.1.2.1.43.5.1.1.2.1")
                    .ConfigureAwait(false);

                if (lcidRes != 0)
                {
                    return CharsetRfc3808.None;
                }

                // The OID is built inline from the first result, e.g. a returned 2 gives the ".2"
                // row of the charset table.
                var (charsetRes, charset) = await client
                    .Get(
                        address,
                        "1.3.6.1.2.1.43.7.1.1.4.1" +
                        string.Format(".{0}", lcid.IntValue))
                    .ConfigureAwait(false);

                if (charsetRes == 0)
                {
                    return MibUtil.GetCharCode(charset.StringValue);
                }

                return CharsetRfc3808.None;
            }
        }

        /// <summary>
        /// Checks if the password entered is correct.
        /// </summary>
        /// <param name="address">IP addressing string format supported by SnmpSharpNet.</param>
        /// <param name="password">Account password</param>
        /// <param name="config">Information for SNMP communication</param>
        /// <returns>Check the result </returns>
        public static async Task<(ValidatePasswordResult, int)> ValidatePasswordAsync(
            string address,
            string password,
            SnmpConfig config)
        {
            // One client serves both the password confirmation and the follow-up lock query.
            // ConvertLocalCharsetByteAsync, called inside the confirmation, opens its own separate
            // client.
            using (var client = new SnmpManagerWrapper(config))
            {
                // Confirm the authenticity of the password.
                var result = await ConfirmPasswordAsync(client, address, password, config);

                // A successful check returns at once with its status. The lock query runs only
                // after a failed check, to tell a wrong password from a locked account.
                if (result.Item1 == ValidatePasswordResult.Ok)
                {
                    return result;
                }

                // Confirm whether to lock the account when authentication fails.

                var lockTuple = await client
                    .Get(
                        address,
                        "1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.4.0")
                    .ConfigureAwait(false);

                // The lock read returns a status and a value; both are needed, because only a
                // status of 0 carries a readable lock flag.
                var (accountError, lockOidData) = lockTuple;

                switch (accountError)
                {
                    // Status 0 and the codes 2, 128 and 129 let the check continue to the original
                    // result. Any other status replaces the result with Ng and that status, so the
                    // caller sees why the lock query failed.
                    case 0:
                    case 2:
                    case 128:
                    case 129:
                        break;

                    default:
                        return (ValidatePasswordResult.Ng, accountError);
                }

                // The account is reported as locked only when the read succeeded and the flag
                // equals 1. With status 2, 128 or 129 the flag is not read, and the original Ng
                // result is returned.
                if (accountError == 0 && (int)lockOidData.IntValue == 1)
                {
                    return (ValidatePasswordResult.AccountLock, accountError);
                }

                // Falls back to the result of ConfirmPasswordAsync, which is Ng at this point
                // along with its own status.
                return result;
            }
        }

        /// <summary>
        /// Confirm the authenticity of the password.
        /// </summary>
        /// <param name="client">SnmpManagerWrapper</param>
        /// <param name="address">IP addressing string format supported by SnmpSharpNet.</param>
        /// <param name="password">Password</param>
        /// <param name="config">Snmp setting</param>
        /// <returns>Check the result.</returns>
        private static async Task<(ValidatePasswordResult, int)> ConfirmPasswordAsync(
           SnmpManagerWrapper client,
           string address,
           string password,
           SnmpConfig config)
        {
            // A null password is treated as empty, so both authentication paths below always have
            // a string to encode.
            var pwd = password ?? string.Empty;

            // Check the value of getting version information parameter.
            string versionInfoOid = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.1.0";
            // The value read here selects the scheme. A failed read, or a read with no integer,
            // ends with Ng and the read's status.
            var versionInfoTuple = await client.Get(address, versionInfoOid).ConfigureAwait(false);
            if (versionInfoTuple.Item1 != 0 || versionInfoTuple.Item2.IntValue == null)
            {
                return (ValidatePasswordResult.Ng, versionInfoTuple.Item1);
            }

            // Value 0 selects the plain scheme: the password is converted to the device's charset
            // and written directly. Any other value selects the SHA-1 challenge–response path
            // below.
            if ((int)versionInfoTuple.Item2.IntValue == 0)
            {
                // Authentication method: There is no AP surface (Do plain text comparison).
                byte[] passwordBytes = await ConvertLocalCharsetByteAsync(address, pwd, config).ConfigureAwait(false);
                if (passwordBytes == null)
                {
                    // -1 is used as the status when the password could not be converted. This
                    // keeps it apart from device-reported codes, which come from the SNMP layer.
                    return (ValidatePasswordResult.Ng, -1);
                }

                // The bytes are sent as a hex string. BitConverter.ToString yields "AB-CD-01", and
                // removing the dashes gives "ABCD01", two characters per byte.
                var sendData = new OidData
                {
                    Oid = "1.3.6.1.4.1.2435.2.4.3.1240.1.6.0",
                    HexValue = BitConverter.ToString(passwordBytes).Replace("-", string.Empty),
                    Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                };

                // The Set's status alone decides the result: 0 gives Ok and anything else gives
                // Ng. The same status is returned so the caller can log it.
                var (sendAuthResult, _) = await client.Set(address, sendData).ConfigureAwait(false);
                return (
                    sendAuthResult == 0 ? ValidatePasswordResult.Ok : ValidatePasswordResult.Ng,
                    sendAuthResult);
            }
            else
            {
                // Authentication method: AP ver1（Do challenge reference comparison encrypted by sha1.）
                // Obtain challenge string.
                string challengeOid = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.1.0";
                // The device supplies a challenge. The copies below read exactly 20 bytes from it,
                // so the value is expected to be at least 20 bytes long.
                var challengeTuple = await client.Get(address, challengeOid).ConfigureAwait(false);
                if (challengeTuple.Item1 != 0)
                {
                    return (ValidatePasswordResult.Ng, versionInfoTuple.Item1);
                }

                // Encrypt challenge by sha1.
                var challenge1 = challengeTuple.Item2.OstringByte;
                // hashData will hold SHA-1 of the password bytes in the device charset, a 20-byte
                // value later mixed into the response.
                byte[] hashData;

                using (SHA1 hash1 = SHA1.Create())
                {
                    // The password is encoded with the device's charset before hashing, so the
                    // hash matches what the device computes from its stored password.
                    byte[] bytes = await ConvertLocalCharsetByteAsync(address, pwd, config).ConfigureAwait(false);
                    if (bytes == null)
                    {
                        return (ValidatePasswordResult.Ng, -1);
                    }

                    // The password bytes are hashed in a single final block; hash1.Hash is only
                    // readable after TransformFinalBlock.
                    hash1.Initialize();
                    hash1.TransformFinalBlock(bytes, 0, bytes.Length);
                    hashData = hash1.Hash;
                }

                // Make challenge want to return by device.
                byte[] challenge2 = new byte[20];
                // A second, client-side challenge is made from 20 random bytes and then hashed.
                // The result is also 20 bytes, since SHA-1 output is 20 bytes.
                using (SHA1 hash1 = SHA1.Create())
                using (RNGCryptoServiceProvider rnd = new RNGCryptoServiceProvider())
                {
                    rnd.GetBytes(challenge2);
                    hash1.TransformFinalBlock(challenge2, 0, challenge2.Length);
                    challenge2 = hash1.Hash;
                }

                // Calculate verification value for addressed key.
                byte[] responce;
                // The response is computed as SHA-1 over a 60-byte buffer. Its three 20-byte slots
                // hold the client challenge, then the device challenge, then the password hash.
                using (SHA1 hash1 = SHA1.Create())
                {
                    hash1.Initialize();
                    byte[] tempData = new byte[60];
                    Array.Copy(challenge2, 0, tempData, 0, 20);
                    Array.Copy(challenge1, 0, tempData, 20, 20);
                    // Copies at most 20 bytes of the password hash. With SHA-1 that is always the
                    // full 20 bytes, filling offsets 40 to 59.
                    Array.Copy(hashData, 0, tempData, 40, (hashData.Length < 20) ? hashData.Length : 20);
                    hash1.TransformFinalBlock(tempData, 0, tempData.Length);

                    // Calculate the verification value.
                    responce = hash1.Hash;
                }

                // Make send data.
                byte[] sendData = new byte[60];
                // The payload order differs from the hashed buffer: device challenge first, client
                // challenge second, response last. Each part is 20 bytes, so 60 bytes become 120
                // hex characters on the wire.
                Array.Copy(challenge1, 0, sendData, 0, 20);
                Array.Copy(challenge2, 0, sendData, 20, 20);
                Array.Copy(responce, 0, sendData, 40, 20);

                // Create Oid data.
                var data = new OidData
                {
                    Oid = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.2.0",
                    HexValue = BitConverter.ToString(sendData).Replace("-", string.Empty),
                    Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                };

                // Send authentication information.
                var (sendAuthResult, _) = await client.Set(address, data).ConfigureAwait(false);

                // As in the plain path, the Set status alone decides Ok or Ng.
                return (
                    sendAuthResult == 0 ? ValidatePasswordResult.Ok : ValidatePasswordResult.Ng,
                    sendAuthResult);
            }
        }

        /// <summary>
        /// Get the firmware information included in the device from the device.
        /// </summary>
        /// <param name="deviceInformation">Device information including IP address</param>
        /// <param name="config">Snmp setting</param>
        /// <returns></returns>
        public static async Task<(CallbackResult, DeviceInformation)> GetFirmwareInfoFromDevice(
            DeviceInformation deviceInformation,
            SnmpConfig config)
        {
            // Reads a numbered list of "KEY=DATA" strings from the device one index at a time and
            // fills deviceInformation in place. It returns the same instance on every path.
            using (var client = new SnmpManagerWrapper(config))
            {
                int index = 1;

                List<string> firmIdList = new List<string>();

                List<string> firmVerList = new List<string>();

                string address = deviceInformation.IpAddress;

                // The loop has no upper bound. It ends only when a value without '=' is read, or
                // when a Get fails.
                while (true)
                {
                    string oid = "1.3.6.1.4.1.2435.2.4.3.99.3.1.6.1.2" +
                        $".{index}";
                    var (res, model) = await client.Get(address, oid).ConfigureAwait(false);
                    if (res != 0)
                    {
                        Logger.Debug(
                            LogCategory.Firmware,
                            "Cannot get MIB data : Model Name = " + deviceInformation.ModelName +
                            " Serial Number = " + deviceInformation.SerialNumber);
                        // A failed Get at any index aborts the whole read. Fields already set in
                        // earlier iterations, such as ModelNameForServerRequest or Spec, stay on
                        // deviceInformation.
                        return (CallbackResult.DeviceInformationMismatch, deviceInformation);
                    }

                    // The first entry without '=' marks the end of the list, so index counting
                    // stops there.
                    if (!model.StringValue.Contains("="))
                    {
                        break;
                    }

                    // key = DATA[Character string code]
                    string[] keyData = model.StringValue.Split(new[] { '=' }, 2);
                    // Only surrounding double quotes are removed: "\"ABC\"" becomes "ABC".
                    string data = keyData[1].Trim('"');

                    // Keys other than these four are skipped; the loop still moves on to the next
                    // index.
                    switch (keyData[0])
                    {
                        case "MODEL":
                            deviceInformation.ModelNameForServerRequest = data;
                            break;
                        case "SPEC":
                            deviceInformation.Spec = data;
                            break;
                        case "FIRMID":
                            firmIdList.Add(data);
                            break;
                        case "FIRMVER":
                            firmVerList.Add(data);
                            break;
                    }

                    index++;
                }

                // FIRMID and FIRMVER entries are paired by position, so unequal counts cannot be
                // matched up and the result is DeviceInformationMismatch. For example, two IDs
                // with one version fails here.
                if (firmIdList.Count != firmVerList.Count)
                {
                    Logger.Debug(
                        LogCategory.Firmware,
                        "The number of FirmID and Firm Version are different : Model Name = " +
                        deviceInformation.ModelName + " Serial Number = " + deviceInformation.SerialNumber);
                    return (
                        CallbackResult.DeviceInformationMismatch,
                        deviceInformation);
                }

                // The i-th ID pairs with the i-th version. The pairs are appended to any firmwares
                // already in the list, which is not cleared first.
                for (int i = 0; i < firmIdList.Count; i++)
                {
                    deviceInformation.Firmwares.Add(new Firmware(firmIdList[i], firmVerList[i]));
                }

                return (CallbackResult.Ok, deviceInformation);
            }
        }

        /// <summary>
        /// Change password.
        /// </summary>
        /// <param name="address">IP addressing string format supported by SnmpSharpNet.</param>
        /// <param name="oldPassword">Old password</param>
        /// <param name="newPassword">New password</param>
        /// <param name="config">Snmp setting</param>
        /// <returns>Result of set password.</returns>
        public static async Task<(bool Result, int Op)> ChangePasswordAsync(
            string address,
            string oldPassword,
            string newPassword,
            SnmpConfig config)
        {
            // Null passwords become empty strings, so hashing and encoding below always have
            // input.
            var oldPwd = oldPassword ?? string.Empty;
            var newPwd = newPassword ?? string.Empty;

            using (var client = new SnmpManagerWrapper(config))
            {
                // Check change-version
                var changeVerTuple = await client.Get(address, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.3.0");

                // Status 2, 128 or 129 is read as "no value" and leaves changeVer at 0. Any other
                // failure ends the method with that status.
                int changeVer = 0;
                if (changeVerTuple.Item1 == 0)
                {
                    changeVer = (int)changeVerTuple.Item2.IntValue;
                }
                else if (
                    changeVerTuple.Item1 == 2 ||
                    changeVerTuple.Item1 == 129 ||
                    changeVerTuple.Item1 == 128)
                {
                    // No data
                    changeVer = 0;
                }
                else
                {
                    return (false, changeVerTuple.Item1);
                }

                // Ver-1
                if (changeVer > 0)
                {
                    // Get challenge
                    var challengeTuple = await client.Get(address, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.1.0", 0);

                    if (challengeTuple.Item1 != 0)
                    {
                        return (false, challengeTuple.Item1);
                    }

                    byte[] challenge = challengeTuple.Item2.OstringByte;

                    // Hashing old-password
                    byte[] oldPwdHash = Sha1(oldPwd);

                    // Make data sent to device
                    byte[] sendbuff = EncryptData(MakeA2_1(challenge, oldPwdHash, newPwd), oldPwdHash);

                    // Create Oid data
                    var oidData = new OidData
                    {
                        Oid = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.3.0",
                        HexValue = BitConverter.ToString(sendbuff).Replace("-", string.Empty),
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                    };

                    // Send authentication information
                    var responseTuple = await client.Set(address, oidData);

                    // Only a successful Set returns true; either way the Set status is passed
                    // back.
                    if (responseTuple.Item1 != 0)
                    {
                        return (false, responseTuple.Item1);
                    }

                    return (true, responseTuple.Item1);
                }

                // Check authentication version
                var askVerTuple = await client.Get(address, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.1.1.0", 0);
                int askVer = 0;
                if (askVerTuple.Item1 == 0)
                {
                    askVer = (int)askVerTuple.Item2.IntValue;
                }
                else if (
                    askVerTuple.Item1 == 2 ||
                    askVerTuple.Item1 == 129 ||
                    askVerTuple.Item1 == 128)
                {
                    // No data
                    askVer = 0;
                }
                else
                {
                    return (false, askVerTuple.Item1);
                }

                // Ver-2
                if (askVer > 0)
                {
                    // Get challenge
                    var challengeTuple = await client.Get(address, "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.1.0", 0);

                    if (challengeTuple.Item1 != 0)
                    {
                        return (false, challengeTuple.Item1);
                    }

                    byte[] challenge = challengeTuple.Item2.OstringByte;

                    // Hashing old-password & new-password
                    byte[] oldPwdHash = Sha1(oldPwd);
                    byte[] newPwdHash = Sha1(newPwd);

                    // Make data sent to device
                    byte[] sendbuff = EncryptData(MakeA2_2(challenge, oldPwdHash, newPwdHash), oldPwdHash);

                    // Create Oid data
                    var oidData = new OidData
                    {
                        Oid = "1.3.6.1.4.1.2435.2.4.3.2435.5.100.10.3.0",
                        HexValue = BitConverter.ToString(sendbuff).Replace("-", string.Empty),
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                    };

                    // Send authentication information
                    var responseTuple = await client.Set(address, oidData);
                    if (responseTuple.Item1 != 0)
                    {
                        return (false, responseTuple.Item1);
                    }

                    return (true, responseTuple.Item1);
                }

                // Ver-3
                if (newPassword == null)
                {
                    newPassword = string.Empty;
                }

                // Encoding.ASCII replaces characters outside ASCII with '?', so only ASCII
                // passwords arrive unchanged.
                byte[] sendPassword = Encoding.ASCII.GetBytes(newPassword);

                OidData ver3OidData = new OidData
                {
                    Oid = "1.3.6.1.4.1.2435.2.4.3.1240.1.7.0",
                    HexValue = BitConverter.ToString(sendPassword).Replace("-", string.Empty),
                    Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                };

                // Send password
                var (ver3Result, _) = await client.Set(address, ver3OidData);

                // As in the other schemes, the Set status decides the bool and is also returned.
                if (ver3Result != 0)
                {
                    return (false, ver3Result);
                }

                return (true, ver3Result);
            }
        }

        /// <summary>
        /// Convert data to A2 encryption.
        /// </summary>
        private static byte[] EncryptData(byte[] srcData, byte[] encryptKey)
        {
            // Every exception, including the ArgumentNullException thrown below for null input, is
            // caught and turned into a null result.
            try
            {
                if (srcData == null ||
                    encryptKey == null)
                {
                    throw new ArgumentNullException();
                }

                // Only the first 16 bytes of encryptKey are used, giving an AES-128 key. A 20-byte
                // SHA-1 hash loses its last 4 bytes here, and a key shorter than 16 bytes makes
                // Array.Copy throw, which also ends in null.
                var key = new byte[16];
                Array.Copy(encryptKey, key, 16);

                // ECB with no padding encrypts each 16-byte block on its own. The input length
                // must therefore be a multiple of 16; the 64- and 48-byte payloads built above
                // both meet this.
                var aesProvider = new AesManaged
                {
                    BlockSize = 128,
                    KeySize = 128,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.None,
                    Key = key,
                };

                // The output stream is created over srcData itself, so the encrypted bytes are
                // written into the same fixed-size buffer, and ToArray returns a buffer of that
                // same length.
                using (var memoryStreamIn = new MemoryStream(srcData))
                using (var memoryStreamOut = new MemoryStream(srcData))
                using (var encryptor = aesProvider.CreateEncryptor())
                using (var cryptoProvider = new CryptoStream(memoryStreamOut, encryptor, CryptoStreamMode.Write))
                {
                    var ibuffer = new byte[1024];

                    int readsize;
                    // Copies the input through the CryptoStream in chunks of up to 1024 bytes; for
                    // the payloads here a single read takes all of it.
                    while ((readsize = memoryStreamIn.Read(ibuffer, 0, ibuffer.Length)) > 0)
                    {
                        cryptoProvider.Write(ibuffer, 0, readsize);
                        cryptoProvider.Flush();
                    }

                    byte[] result = memoryStreamOut.ToArray();
                    return result;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Convert strings to SHA1.
        /// </summary>
        /// <param name="data">Data to be converted.</param>
        /// <returns>data which be converted.</returns>
        private static byte[] Sha1(string data)
        {
            // Hashes the UTF-8 bytes of the string and returns 20 bytes. For example, "" hashes to
            // the SHA-1 of zero bytes rather than failing.
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            using (SHA1 hash1 = new SHA1CryptoServiceProvider())
            {
                return hash1.ComputeHash(bytes);
            }
        }

        /// <summary>
        /// Returns p followed by random bytes up to a total of 32. For example, a 5-byte input gets
        /// 27 random bytes and a 32-byte input gets none. An input longer than 32 bytes is written
        /// whole with no padding.
        /// </summary>
        private static byte[] MakeP(byte[] p)
        {
            var plen = p.Length <= 32 ? p.Length : 32;

            var padn = 32 - plen;

            using (var ms = new MemoryStream())
            using (var rnd = new RNGCryptoServiceProvider())
            {
                ms.Write(p, 0, p.Length);

                var randomByte = new byte[1];

                for (; padn > 0; padn--)
                {
                    rnd.GetBytes(randomByte);
                    ms.WriteByte(randomByte[0]);
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Interleaves device challenge, old-password hash and padded new password into a 64-byte
        /// block. Layout: challenge[0..8], hNP[0..8], challenge[8..16], hNP[8..16],
        /// challenge[16..20], hA1[16..20], hNP[16..24], challenge[16..20], four length bytes,
        /// hNP[24..32].
        /// </summary>
        private static byte[] MakeA2_1(byte[] challenge, byte[] hA1, string npStr)
        {
            var np = Encoding.UTF8.GetBytes(npStr);

            // The new password's byte length is cast to a byte and repeated four times to fill one
            // 4-byte slot in the block.
            var nplen = (byte)np.Length;

            var hNP = MakeP(np);

            var pLen = new byte[] { nplen, nplen, nplen, nplen };

            using (var ms = new MemoryStream())
            {
                // The challenge must be at least 20 bytes and hNP at least 32, or
                // MemoryStream.Write throws on the slices below.
                ms.Write(challenge, 0, 8);
                ms.Write(hNP, 0, 8);

                ms.Write(challenge, 8, 8);
                ms.Write(hNP, 8, 8);

                ms.Write(challenge, 16, 4);
                ms.Write(hA1, 16, 4);
                ms.Write(hNP, 16, 8);

                ms.Write(challenge, 16, 4);
                ms.Write(pLen, 0, 4);
                ms.Write(hNP, 24, 8);

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Builds a 48-byte block: c1[0..8], hN[0..8], c1[8..16], hN[8..16], c1[16..20],
        /// hA1[16..20], hN[16..20], hA1[16..20]. All three inputs must be at least 20 bytes, which
        /// SHA-1 hashes and a 20-byte challenge satisfy.
        /// </summary>
        private static byte[] MakeA2_2(byte[] c1, byte[] hA1, byte[] hN)
        {
            using (var ms = new MemoryStream())
            {
                ms.Write(c1, 0, 8);
                ms.Write(hN, 0, 8);

                ms.Write(c1, 8, 8);
                ms.Write(hN, 8, 8);

                ms.Write(c1, 16, 4);
                ms.Write(hA1, 16, 4);
                ms.Write(hN, 16, 4);

                ms.Write(hA1, 16, 4);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Run Network Reset
        /// </summary>
        /// <param name="address">IP Address</param>
        /// <param name="config">SNMP information</param>
        /// <returns>Error code.</returns>
        public static async Task<int> NetworkResetAsync(string address, SnmpConfig config)
        {
            using (var client = new SnmpManagerWrapper(config))
            {
                // The first attempt writes a fixed integer to one OID.
                var data = new OidData
                {
                    Oid = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.4.1.4.0",
                    Syntax = SnmpSharpNet.SnmpConstants.SMI_INT,
                    IntValue = 23205,
                };

                var (res, _) = await client.Set(address, data).ConfigureAwait(false);

                // Codes 2, 128, 129 and 130 from the first Set cause a retry with the same value
                // at a second OID. Any other code, including 0, is returned as is.
                if (res == 2 || res == 128 || res == 129 || res == 130)
                {
                    data = new OidData
                    {
                        Oid = "1.3.6.1.4.1.1240.2.3.4.2.2.0",
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_INT,
                        IntValue = 23205,
                    };

                    (res, _) = await client.Set(address, data).ConfigureAwait(false);
                }

                // The returned code comes from the last Set made, so after a retry it reflects the
                // second OID only.
                return res;
            }
        }

        /// <summary>
        /// Run power off.
        /// </summary>
        /// <param name="address">IP Address</param>
        /// <param name="config">SNMP information</param>
        /// <returns>Error code.</returns>
        public static async Task<int> DeviceRebootAsync(string address, SnmpConfig config)
        {
            using (var client = new SnmpManagerWrapper(config))
            {
                // A single Set of a fixed integer; the raw status goes back to the caller with no
                // interpretation.
                var data = new OidData
                {
                    Oid = "1.3.6.1.4.1.1240.2.3.4.2.3.0",
                    Syntax = SnmpSharpNet.SnmpConstants.SMI_INT,
                    IntValue = 21930,
                };

                var (res, _) = await client.Set(address, data).ConfigureAwait(false);

                return res;
            }
        }

        /// <summary>
        /// Set IP address to device by broadcast communication.
        /// </summary>
        /// <param name="macAddress">MAC Address</param>
        /// <param name="ipAddress">IP Address to set.</param>
        /// <param name="subnetMask">Subnet masks to be set</param>
        /// <param name="gateway">Gateway address</param>
        /// <param name="ipMethod">IP Address allocation method</param>
        /// <param name="config">Snmp setting</param>
        /// <returns>Process result.</returns>
        public static int SetUnConfigureDevice(
            string macAddress,
            string ipAddress,
            string subnetMask,
            string gateway,
            int ipMethod,
            SnmpConfig config)
        {
            // Synchronous, unlike its neighbours: it sends one broadcast Set carrying all five
            // values. It is addressed by MAC rather than IP.
            using (var snmpClient = new SnmpManagerWrapper(config))
            {
                // The MAC is passed through as HexValue, so macAddress must already be a hex
                // string that the wrapper accepts.
                var oidmac = new OidData
                {
                    Oid = "1.3.6.1.4.1.1240.2.3.4.5.2.12.0",
                    HexValue = macAddress,
                    Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                };

                var oidip = new OidData
                {
                    Oid = "1.3.6.1.4.1.1240.2.3.4.5.2.3.0",
                    Ostring = ipAddress,
                    Syntax = SnmpSharpNet.SnmpConstants.SMI_IPADDRESS,
                };

                var oidsub = new OidData
                {
                    Oid = "1.3.6.1.4.1.1240.2.3.4.5.2.4.0",
                    Ostring = subnetMask,
                    Syntax = SnmpSharpNet.SnmpConstants.SMI_IPADDRESS,
                };

                var oidgw = new OidData
                {
                    Oid = "1.3.6.1.4.1.1240.2.3.4.5.2.5.0",
                    Ostring = gateway,
                    Syntax = SnmpSharpNet.SnmpConstants.SMI_IPADDRESS,
                };

                var oidbootm = new OidData
                {
                    Oid = "1.3.6.1.4.1.1240.2.3.4.5.2.6.0",
                    IntValue = ipMethod,
                    Syntax = SnmpSharpNet.SnmpConstants.SMI_INT,
                };

                // All five values travel in one request in this order: MAC, IP, subnet mask,
                // gateway, then the allocation method.
                var setdata = new List<OidData>
                {
                    oidmac,
                    oidip,
                    oidsub,
                    oidgw,
                    oidbootm,
                };

                var broadResult = snmpClient.BroadcastSet("255.255.255.255", setdata);

                // Success means at least one response came back; the contents of the responses are
                // not examined. An empty result gives -1 and anything else gives 0.
                if (broadResult.Count == 0)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Set the network information for TCP/IP Configuration.
        /// </summary>
        /// <param name="address">IP address</param>
        /// <param name="newIpAddress">New IP address</param>
        /// <param name="subnetMask">Subnet mask</param>
        /// <param name="gateway">Gateway IP address</param>
        /// <param name="ipMethod">IP address type</param>
        /// <param name="nodeName">Node name</param>
        /// <param name="location">Device physical location</param>
        /// <param name="contact">Administrator name</param>
        /// <param name="charset">Charset of the device</param>
        /// <param name="config">Snmp setting</param>
        /// <returns>0 in case of success</returns>
        public static async Task<int> SetNetworkSettingAsync(
            string address,
            string newIpAddress,
            string subnetMask,
            string gateway,
            int? ipMethod,
            string nodeName,
            string location,
            string contact,
            CharsetRfc3808 charset,
            SnmpConfig config)
        {
            // Only non-null arguments become values to set, so callers can change a subset of
            // settings. Everything chosen is sent in one Set request.
            using (var client = new SnmpManagerWrapper(config))
            {
                List<OidData> setNetWorkData = new List<OidData>();
                if (newIpAddress != null)
                {
                    OidData newIpAddressData = new OidData
                    {
                        Oid = "1.3.6.1.4.1.1240.2.3.4.5.2.3.0",
                        Ostring = newIpAddress,
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_IPADDRESS,
                    };
                    setNetWorkData.Add(newIpAddressData);
                }

                if (subnetMask != null)
                {
                    OidData subnetMaskData = new OidData
                    {
                        Oid = "1.3.6.1.4.1.1240.2.3.4.5.2.4.0",
                        Ostring = subnetMask,
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_IPADDRESS,
                    };
                    setNetWorkData.Add(subnetMaskData);
                }

                if (gateway != null)
                {
                    OidData gatewayIpData = new OidData
                    {
                        Oid = "1.3.6.1.4.1.1240.2.3.4.5.2.5.0",
                        Ostring = gateway,
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_IPADDRESS,
                    };
                    setNetWorkData.Add(gatewayIpData);
                }

                // ipMethod is nullable, so null leaves the allocation method unchanged while 0 is
                // sent as a real value.
                if (ipMethod != null)
                {
                    OidData setBootData = new OidData
                    {
                        Oid = "1.3.6.1.4.1.1240.2.3.4.5.2.6.0",
                        IntValue = ipMethod,
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_INT,
                    };
                    setNetWorkData.Add(setBootData);
                }

                if (nodeName != null)
                {
                    // The node name is sent as a plain Ostring. Location and contact below are
                    // instead converted to hex using the given charset.
                    OidData setNodeNameData = new OidData
                    {
                        Oid = "1.3.6.1.2.1.1.5.0",
                        Ostring = nodeName,
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                    };
                    setNetWorkData.Add(setNodeNameData);
                }

                if (location != null)
                {
                    OidData setLocationData = new OidData
                    {
                        Oid = "1.3.6.1.2.1.1.6.0",
                        HexValue = MibUtil.ConvStringToHexStringByPcEncoding(location, charset),
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                    };
                    setNetWorkData.Add(setLocationData);
                }

                if (contact != null)
                {
                    OidData setContactData = new OidData
                    {
                        Oid = "1.3.6.1.2.1.1.4.0",
                        HexValue = MibUtil.ConvStringToHexStringByPcEncoding(contact, charset),
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                    };
                    setNetWorkData.Add(setContactData);
                }

                // With nothing to set, no request is made and 0 is returned, the same code as a
                // successful Set.
                if (setNetWorkData.Any())
                {
                    var (returnCode, _) = await client.Set(address, setNetWorkData).ConfigureAwait(false);

                    return returnCode;
                }

                return 0;
            }
        }

        /// <summary>
        /// Set the basic network information for advanced TCP/IP Configuration.
        /// </summary>
        public static async Task<int> SetNetworkSettingAsync(
            string address,
            string location,
            string contact,
            CharsetRfc3808 charset,
            SnmpConfig config)
        {
            // Sets only location and contact, encoded with the given charset. Nulls are skipped
            // and an empty request returns 0 without contacting the device.
            using (var client = new SnmpManagerWrapper(config))
            {
                List<OidData> setNetWorkData = new List<OidData>();
                if (location != null)
                {
                    OidData setLocationData = new OidData
                    {
                        Oid = "1.3.6.1.2.1.1.6.0",
                        HexValue = MibUtil.ConvStringToHexStringByPcEncoding(location, charset),
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                    };
                    setNetWorkData.Add(setLocationData);
                }

                if (contact != null)
                {
                    OidData setContactData = new OidData
                    {
                        Oid = "1.3.6.1.2.1.1.4.0",
                        HexValue = MibUtil.ConvStringToHexStringByPcEncoding(contact, charset),
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                    };
                    setNetWorkData.Add(setContactData);
                }

                if (setNetWorkData.Any())
                {
                    var (returnCode, _) = await client.Set(address, setNetWorkData).ConfigureAwait(false);

                    return returnCode;
                }

                return 0;
            }
        }

        /// <summary>
        /// Writes writeLockPassword as an octet string. The flag chooses which of two OIDs receives
        /// it: one when turning the lock on, the other when turning it off. The raw Set status is
        /// returned.
        /// </summary>
        public static async Task<int> SetRemixUiDataWriteLock(
            string address,
            bool bWriteLockOn,
            string writeLockPassword,
            SnmpConfig config)
        {
            OidData removeTargetOidData = new OidData
            {
                Ostring = writeLockPassword,
                Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                Oid = bWriteLockOn ?
                    "1.3.6.1.4.1.2435.2.4.3.2435.5.55.4.0" :
                    "1.3.6.1.4.1.2435.2.4.3.2435.5.55.5.0",
            };

            using (var client = new SnmpManagerWrapper(config))
            {
                var setData = new List<OidData> { removeTargetOidData };

                var (returnCode, _) = await client.Set(address, setData).ConfigureAwait(false);

                return returnCode;
            }
        }

        /// <summary>
        /// Wait for reboot completion
        /// </summary>
        /// <param name="address">IP address</param>
        /// <param name="waitTime">waitTime</param>
        /// <param name="oid">Oid</param>
        /// <param name="config">Snmp setting</param>
        /// <returns></returns>
        public static async Task<int> SnmpWait(string address, int waitTime, string oid, SnmpConfig config)
        {
            // Count waitTime
            int count = 0;
            // result always holds the status of the most recent Get, which is what the caller
            // receives on either exit.
            int result;
            while (true)
            {
                // Snmp send data
                using (var client = new SnmpManagerWrapper(config))
                {
                    // A new client is created for every attempt, so no connection state carries
                    // over from a failed try.
                    var (returnCode, _) = await client.Get(address, oid).ConfigureAwait(false);
                    result = returnCode;
                    if (result == 0)
                    {
                        break;
                    }
                }

                // count is increased before the comparison. waitTime 3 allows at most three Gets
                // with two one-second sleeps. With 0 or a negative value the equality never holds,
                // and the loop runs until a Get succeeds.
                if (waitTime == ++count)
                {
                    break;
                }

                // Blocks the calling thread for a second between attempts rather than awaiting a
                // delay.
                System.Threading.Thread.Sleep(1000);
            }

            return result;
        }

        /// <summary>
        /// Check that device reboot is complete.
        /// </summary>
        /// <param name="snmp">Snmp setting</param>
        /// <param name="address">IP Address</param>
        /// <param name="maxWaitTimeSeconds">Max wait time that check that device reboot is complete.</param>
        /// <returns>Result whether to reboot process is completed.</returns>
        public static async Task<bool> SnmpRestartCheckAsync(SnmpConfig snmp, string address, long maxWaitTimeSeconds)
        {
            // restart records whether the device has been seen going unreachable (status -1).
            // Success requires seeing that first and then a status of 0.
            bool restart = false;
            var sw = new Stopwatch();
            // The OID to poll comes from MibUtil's table, not a literal.
            var oid = MibUtil.ConvertMibId2Oid(MibUtil.MibId.GET_ENG);
            sw.Start();

            do
            {
                try
                {
                    using (var client = new SnmpManagerWrapper(snmp))
                    {
                        var (result, _) = await client.Get(address, oid).ConfigureAwait(false);
                        // Phase one waits for -1 and ignores a status of 0. So a device that has
                        // not yet begun rebooting is not mistaken for one that has finished.
                        if (!restart)
                        {
                            if (result == -1)
                            {
                                restart = true;
                                Logger.Debug(LogCategory.Snmp, "restart is true");
                            }
                        }
                        else
                        {
                            if (result == 0)
                            {
                                Logger.Debug(LogCategory.Snmp, "restart is completed");
                                return true;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged and the loop carries on, so a transient failure only
                    // costs one attempt.
                    Logger.Error(LogCategory.Snmp, $"{e} (address : {address}, oid: {oid})");
                }

                // If no drop is seen within maxWaitTimeSeconds × 100 ms, the device is assumed to
                // have restarted already and true is returned. For example, 60 gives 6,000 ms here
                // against a 60,000 ms overall limit.
                if (!restart && sw.ElapsedMilliseconds > maxWaitTimeSeconds * 100)
                {
                    Logger.Debug(
                        LogCategory.Snmp,
                        $"Start of reboot is not detected.It is determined that it has been restarted. ({address})");
                    return true;
                }

                // Waits one second between polls without blocking the thread.
                await Task.Delay(1 * 1000).ConfigureAwait(false);
            }
            while (sw.ElapsedMilliseconds < maxWaitTimeSeconds * 1000);

            // Reached when the drop was seen but the device did not answer again within
            // maxWaitTimeSeconds × 1000 ms.
            Logger.Debug(LogCategory.Snmp, $"GetNetworkDeviceReadyStatusAsync : Timeout ({address})");
            return false;
        }

        /// <summary>
        /// Whether a firmware update file may be sent: Success, or FirmwareUpdateIsDisabled.
        /// </summary>
        public static async Task<CallbackResult> IsFirmwareUpdatePossibleAsync(string address, SnmpConfig config)
        {
            // Maps the bool from IsFirmwareUpdateEnable onto the two CallbackResult values.
            // Exceptions there are already caught and end up as FirmwareUpdateIsDisabled.
            return await IsFirmwareUpdateEnable(address, config).ConfigureAwait(false) ? CallbackResult.Success : CallbackResult.FirmwareUpdateIsDisabled;
        }

        /// <summary>
        /// Whether the device's raw port 9100 is enabled: Success, Port9100Disable, or the SNMP error.
        /// </summary>
        public static async Task<CallbackResult> IsDevicePort9100EnabledAsync(string address, SnmpConfig config)
        {
            const string oidPort9100Enable = "1.3.6.1.4.1.2435.2.4.3.2435.5.900.150.0";
            using (var client = new SnmpManagerWrapper(config))
            {
                var (res, val) = await client.Get(address, oidPort9100Enable).ConfigureAwait(false);
                if (res != 0)
                {
                    Logger.Error(LogCategory.Snmp, $"Port9100 check: SNMP Error (Address = {address}, Error = {res})");
                    // Codes between UsmStatsDecryptionErrors and UsmStatsUnsupportedSecLevels,
                    // inclusive, count as SNMPv3 security errors. Every other non-zero code
                    // becomes a generic SnmpError.
                    return res <= SnmpErrors.UsmStatsUnsupportedSecLevels && res >= SnmpErrors.UsmStatsDecryptionErrors ? CallbackResult.SnmpV3SecurityError : CallbackResult.SnmpError;
                }
                // Only a value of exactly 1 counts as enabled; any other integer gives
                // Port9100Disable.
                return (int)val.IntValue == 1 ? CallbackResult.Success : CallbackResult.Port9100Disable;
            }
        }

        /// <summary>
        /// Determine whether it is a firmware update target.
        /// </summary>
        public static async Task<bool> IsFirmwareUpdateEnable(string address, SnmpConfig config)
        {
            try
            {
                // Both values are read before deciding, so the status and value of each are
                // available to the rules below and to the log lines.
                using (var client = new SnmpManagerWrapper(config))
                {
                    //Check the support of Firmware update.
                    var valUpdateSupported = await client
                        .Get(
                            address,
                            "1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0")
                        .ConfigureAwait(false);

                    // Check the state of Firmware update enable
                    var valUpdateEnable = await client
                        .Get(
                            address,
                            "1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0")
                        .ConfigureAwait(false);

                    switch (valUpdateSupported.Item1)
                    {
                        // With the first read succeeding, the update is allowed if the first value
                        // is 1 and the second read succeeds with value 1, or if the first value is
                        // 0. A first value of 1 with any other second outcome falls through to
                        // false.
                        case 0:
                            if ((int)valUpdateSupported.Item2.IntValue == 1 &&
                                valUpdateEnable.Item1 == 0 &&
                                (int)valUpdateEnable.Item2.IntValue == 1)
                            {
                                return true;
                            }

                            if ((int)valUpdateSupported.Item2.IntValue == 0)
                            {
                                return true;
                            }

                            break;

                        // Status 2 on the first read allows the update only if the second read
                        // also returned 2.
                        case 2:

                            if (valUpdateEnable.Item1 == 2)
                            {
                                return true;
                            }

                            break;
                        // Status 128 or 129 on the first read allows the update if the second read
                        // returned 2, 128 or 129. A successful second read does not qualify here.
                        case 128:
                        case 129:
                            if (valUpdateEnable.Item1 == 2 ||
                                valUpdateEnable.Item1 == 128 ||
                                valUpdateEnable.Item1 == 129)
                            {
                                return true;
                            }

                            break;

                        default:
                            break;
                    }

                    Logger.Debug(
                        LogCategory.Snmp,
                        string.Format(
                            "SnmpErrors: BrFirmUpdateSupported→{0}, brFirmUpdateEnable→{1}",
                            valUpdateSupported.Item1,
                            valUpdateEnable.Item1));

                    // Both values are logged only when present. Otherwise the two statuses are
                    // logged in the same message format instead.
                    if (valUpdateSupported.Item2 != null && valUpdateEnable.Item2 != null)
                    {
                        Logger.Debug(
                            LogCategory.Snmp,
                            string.Format(
                                "Firmware Update is Disabled (Address = {0}, BrFirmUpdateSupported = {1}, brFirmUpdateEnable = {2})",
                                address,
                                valUpdateSupported.Item2.IntValue,
                                valUpdateEnable.Item2.IntValue));
                    }
                    else
                    {
                        Logger.Debug(
                            LogCategory.Snmp,
                            string.Format(
                                "Firmware Update is Disabled (Address = {0}, BrFirmUpdateSupported = {1}, brFirmUpdateEnable = {2})",
                                address,
                                valUpdateSupported.Item1,
                                valUpdateEnable.Item1));
                    }

                    return false;
                }
            }
            catch (Exception e)
            {
                Logger.Error(
                    LogCategory.Snmp,
                    $"{e.Message} (address : {address}, oid : 1.3.6.1.4.1.2435.2.4.3.2435.5.101.1.0, 1.3.6.1.4.1.2435.2.4.3.2435.5.101.2.0)");
                // Any exception, for example from casting a missing IntValue, results in
                // "disabled".
                return false;
            }
        }

        public static async Task<bool> CompareFirmwareKey(string address, string fFirmwareKeyword, SnmpConfig snmpConfig)
        {
            // The count comes first, then one Get for all indexed keyword OIDs. The result is true
            // if any keyword equals fFirmwareKeyword.
            using (var snmpClient = new SnmpManagerWrapper(snmpConfig))
            {
                // Get the number of firmware key words to be supported.
                var tapleFirmwareKeywordCount = await snmpClient
                    .Get(
                        address,
                        "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.1.0")
                    .ConfigureAwait(false);

                if (tapleFirmwareKeywordCount.Item1 != 0)
                {
                    Logger.Debug(
                        LogCategory.Snmp,
                        "Snmp Error (Oid = 1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.1.0, address = " +
                        address + ")");
                    // A failed count read returns true, so the keyword check does not block the
                    // caller when the device cannot report it.
                    return true;
                }

                int countFirmWare = Convert.ToInt32(tapleFirmwareKeywordCount.Item2.IntValue);

                // Builds one OID for each index from 1 to the count. For example, a count of 3
                // gives the ".1", ".2" and ".3" rows. A count of 0 gives an empty list, and a
                // negative count makes Enumerable.Range throw.
                var walkingOidList = Enumerable.Range(1, countFirmWare)
                   .Select(index => "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.2.1.2" + $".{index}")
                   .ToList();

                // Gets Oid data of the firmware keywords returned by the device.
                var tapleFirmwareKeyword = await snmpClient
                    .Get(address, walkingOidList)
                    .ConfigureAwait(false);

                if (tapleFirmwareKeyword.Item1 != 0)
                {
                    Logger.Debug(
                        LogCategory.Snmp,
                        "Snmp Error (Oid = 1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.55.2.1.2, address = " +
                        address + ")");
                    // A failure while reading the keywords also returns true, matching the count
                    // failure above.
                    return true;
                }

                // Exact, case-sensitive string equality against each returned value; a single
                // match is enough.
                return tapleFirmwareKeyword.Item2.Count(x => x.StringValue == fFirmwareKeyword) >= 1;
            }
        }

        public static async Task<int> SetBrotherOnlineRegistrationSettings(string address, string pinCode, CharsetRfc3808 charset, SnmpConfig config, ProxySettings proxy = null)
        {
            // Gathers the registration and proxy values through
            // CreateOidDataForBrotherOnlineRegistration and writes them in one Set.
            using (var client = new SnmpManagerWrapper(config))
            {
                var setBrotherOnlineSnmpData = new List<OidData>();

                setBrotherOnlineSnmpData.AddRange(CreateOidDataForBrotherOnlineRegistration(pinCode, proxy, charset));

                if (setBrotherOnlineSnmpData.Any())
                {
                    var (returnCode, _) = await client.Set(address, setBrotherOnlineSnmpData).ConfigureAwait(false);
                    return returnCode;
                }
            }

            // Reached when there was nothing to set; 0 is returned without contacting the device,
            // the same code as a successful Set.
            return 0;
        }

        public static async Task<(int errorCode, OidData retOidData)> GetBrotherOnlineRegistrationStatus(string address, SnmpConfig config)
        {
            using (var client = new SnmpManagerWrapper(config))
            {
                // Returns the raw status and value unchanged; reading the status value is left to
                // the caller.
                var (returnCode, retOidData) = await client.Get(address, "1.3.6.1.4.1.2435.2.4.3.2435.5.36.33.0").ConfigureAwait(false);
                return (returnCode, retOidData);
            }
        }

        public static List<OidData> CreateOidDataForBrotherOnlineRegistration(string pinCode, ProxySettings proxy, Umbrella.Common.Data.Device.CharsetRfc3808 charset)
        {
            // The list order follows the code: proxy entries first, then the PIN. For example, an
            // enabled proxy with only a server and a non-empty PIN gives four entries: enable
            // flag, server, port, PIN.
            List<OidData> oidsForBrotherOnlineRegistration = new List<OidData>();

            // A null proxy leaves the device's proxy settings untouched; only the PIN, if any, is
            // added.
            if (proxy != null)
            {
                if (proxy.Enable)
                {
                    OidData oidProxyEnable = new OidData()
                    {
                        Oid = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.2.0",
                        IntValue = 1,
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_INT,
                    };
                    oidsForBrotherOnlineRegistration.Add(oidProxyEnable);

                    // Many characters encoding is not defined strictly, so transform according to the device settings.
                    if (proxy.Server != null)
                    {
                        OidData oidProxyServer = new OidData()
                        {
                            Oid = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.12.1.3.1",
                            HexValue = MibUtil.ConvStringToHexStringByPcEncoding(proxy.Server, charset),
                            Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                        };
                        oidsForBrotherOnlineRegistration.Add(oidProxyServer);
                    }

                    // The port is always sent when the proxy is enabled, while server, username
                    // and password are each added only when non-null.
                    OidData oidProxyPort = new OidData()
                    {
                        Oid = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.12.1.4.1",
                        IntValue = proxy.Port,
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_INT,
                    };
                    oidsForBrotherOnlineRegistration.Add(oidProxyPort);

                    // Many characters encoding is not defined strictly, so transform according to the device settings.
                    if (proxy.Username != null)
                    {
                        OidData oidProxyUsername = new OidData()
                        {
                            Oid = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.12.1.5.1",
                            HexValue = MibUtil.ConvStringToHexStringByPcEncoding(proxy.Username, charset),
                            Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                        };
                        oidsForBrotherOnlineRegistration.Add(oidProxyUsername);
                    }

                    // Many characters encoding is not defined strictly, so transform according to the device settings.
                    if (proxy.Password != null)
                    {
                        OidData oidProxyPassword = new OidData()
                        {
                            Oid = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.12.1.6.1",
                            HexValue = MibUtil.ConvStringToHexStringByPcEncoding(proxy.Password, charset),
                            Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                        };
                        oidsForBrotherOnlineRegistration.Add(oidProxyPassword);
                    }
                }
                else
                {
                    // Disable the proxy.
                    OidData oidProxyEnable = new OidData()
                    {
                        Oid = "1.3.6.1.4.1.2435.2.4.3.2435.10.1.2.0",
                        IntValue = 0,
                        Syntax = SnmpSharpNet.SnmpConstants.SMI_INT,
                    };
                    oidsForBrotherOnlineRegistration.Add(oidProxyEnable);
                }
            }

            // Both null and empty PINs are skipped, so an empty string never overwrites a stored
            // PIN.
            if (!string.IsNullOrEmpty(pinCode))
            {
                OidData oidSetPinCode = new OidData()
                {
                    Oid = "1.3.6.1.4.1.2435.2.4.3.2435.5.36.21.0",
                    HexValue = MibUtil.ConvStringToHexStringByPcEncoding(pinCode, charset),
                    Syntax = SnmpSharpNet.SnmpConstants.SMI_OCTETSTRING,
                };
                oidsForBrotherOnlineRegistration.Add(oidSetPinCode);
            }

            // The caller receives a new list every time; an empty list signals that there is
            // nothing to send.
            return oidsForBrotherOnlineRegistration;
        }

        /// <summary>
        /// Result of the password check.
        /// </summary>
        public enum ValidatePasswordResult : int
        {
            Ok = 0,
            /// <summary>
            /// Success is an alias of Ok, so both names compare equal and both have the value 0.
            /// </summary>
            Success = Ok,
            Ng = 1,
            /// <summary>
            /// Only ValidatePasswordAsync produces this value, after a failed check when the device
            /// reports its lock flag as 1.
            /// </summary>
            AccountLock = 2,
        }
    }
}

/*
 * Converts between the activation server's JSON text and the request and reply objects, and builds
 * the device lists for the different request kinds from LsDevice objects. Each builder copies a
 * different subset of device fields into PostDevice. Fields left null are dropped from the JSON by
 * the attributes on PostDevice, so the chosen fields decide what the server receives.
 */
using System.Collections.Generic;
using Umbrella.Common.Data.LightSolutionDeviceData;
using Umbrella.Common.Util;
using ResultCallbackResult = Umbrella.Common.Data.Result.CallbackResult;

namespace Umbrella.Common.Data.LightSolutionData
{
    public static class LsJson
    {
        public static PostItemData PostDeserialize(string jsonString)
        {
            // Null or empty text gives an empty object instead of reaching JsonUtil, so callers
            // get an object for that case.
            if (string.IsNullOrEmpty(jsonString))
            {
                return new PostItemData();
            }

            return JsonUtil.Deserialize<PostItemData>(jsonString);
        }

        public static string PostSerialize(PostItemData jsonObj)
        {
            return JsonUtil.Serialize(jsonObj);
        }

        public static ResponseItemData ResponseDeserialize(string jsonString)
        {
            if (string.IsNullOrEmpty(jsonString))
            {
                return new ResponseItemData();
            }

            return JsonUtil.Deserialize<ResponseItemData>(jsonString);
        }

        public static string ResponseSerialize(ResponseItemData jsonObj)
        {
            return JsonUtil.Serialize(jsonObj);
        }

        public static List<PostDevice> ConvertPostDeviceForGetTempId(List<LsDevice> devices)
        {
            // Every builder returns null, not an empty list, for a null input, which leaves
            // PostItemData.Devices null and omitted.
            if (devices == null)
            {
                return null;
            }

            List<PostDevice> postDevices = new List<PostDevice>();

            foreach (LsDevice dev in devices)
            {
                postDevices.Add(new PostDevice()
                {
                    ActivationId = dev.DeviceValidationId,
                    Macs = new List<string>() { dev.MacAddress, dev.MacAddress2 },
                    ModelNameAs = dev.LsActivationModelName,
                    ModelNameDisp = dev.ModelName,
                    Status = dev.SolutionSwitchAllStatus,
                    Funcs = dev.SolutionSwitchAllCapability
                });
            }

            return postDevices;
        }

        public static List<PostDevice> ConvertPostDeviceByTempId(List<LsDevice> devices)
        {
            if (devices == null)
            {
                return null;
            }

            List<PostDevice> postDevices = new List<PostDevice>();

            foreach (LsDevice dev in devices)
            {
                // Only status and tempId are set; the device is identified by its TempId here.
                postDevices.Add(new PostDevice()
                {
                    Status = dev.SolutionSwitchAllStatus,
                    TempId = dev.TempId
                });
            }

            return postDevices;
        }

        /// <summary>
        /// status decides whether SolutionSwitchAllStatus is sent, and challengeKeyCommandId
        /// whether PjlChallengeKey and CommandId are sent; when a flag is false those fields are
        /// null and so omitted. TempId is always copied.
        /// </summary>
        public static List<PostDevice> ConvertSendDevice(List<LsDevice> devices, bool status, bool challengeKeyCommandId)
        {
            if (devices == null)
            {
                return null;
            }

            List<PostDevice> postDevices = new List<PostDevice>();

            foreach (LsDevice dev in devices)
            {
                postDevices.Add(new PostDevice()
                {
                    ActivationId = dev.DeviceValidationId,
                    Macs = new List<string>() { dev.MacAddress, dev.MacAddress2 },
                    ModelNameAs = dev.LsActivationModelName,
                    ModelNameDisp = dev.ModelName,
                    ChallengeKey = challengeKeyCommandId ? dev.PjlChallengeKey : null,
                    CommandId = challengeKeyCommandId ? dev.CommandId : null,
                    Status = status ? dev.SolutionSwitchAllStatus : null,
                    Funcs = dev.SolutionSwitchAllCapability,
                    TempId = dev.TempId
                });
            }

            return postDevices;
        }

        /// <summary>
        /// Sends only TempId, so each device entry serializes as just its tempId, or as an empty
        /// object when TempId is null.
        /// </summary>
        public static List<PostDevice> TmpIdOnlyConvertSendDevice(List<LsDevice> devices)
        {
            if (devices == null)
            {
                return null;
            }

            List<PostDevice> postDevices = new List<PostDevice>();

            foreach (LsDevice dev in devices)
            {
                postDevices.Add(new PostDevice()
                {
                    TempId = dev.TempId
                });
            }

            return postDevices;
        }

        /// <summary>
        /// An empty or null commandId keeps each device's own CommandId; any other value is sent
        /// for every device, e.g. "c1" gives commandId "c1" on all entries.
        /// </summary>
        public static List<PostDevice> CommandConvertSendDevice(List<LsDevice> devices, string commandId = "")
        {
            if (devices == null)
            {
                return null;
            }

            List<PostDevice> postDevices = new List<PostDevice>();

            foreach (LsDevice dev in devices)
            {
                postDevices.Add(new PostDevice()
                {
                    ChallengeKey = dev.PjlChallengeKey,
                    CommandId = string.IsNullOrEmpty(commandId) ? dev.CommandId : commandId,
                    TempId = dev.TempId
                });
            }

            return postDevices;
        }
    }
}

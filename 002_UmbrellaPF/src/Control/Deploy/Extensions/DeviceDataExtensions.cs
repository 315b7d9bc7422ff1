/*
 * Decides whether a DeviceData qualifies for MDT by checking its model name, model type,
 * connection type and ODM deployment flag in turn. The first check that fails returns false, and
 * true comes only when all of them pass. Null input throws instead of returning false.
 */
using System;
using Umbrella.Common.Data.Device;

namespace Umbrella.PF.Control.Deploy.Extensions
{
    /// <summary>
    /// DeviceData extension methods
    /// </summary>
    public static class DeviceDataExtensions
    {
        /// <summary>
        /// Determines whether the DeviceData is valid for MDT
        /// </summary>
        /// <param name="deviceData">DeviceData</param>
        /// <returns>true if valid for MDT, otherwise false</returns>
        public static bool IsValidForMdt(this DeviceData deviceData)
        {
            if (deviceData == null)
            {
                throw new ArgumentNullException(nameof(deviceData));
            }

            // Upper-casing first makes this substring match case-insensitive.
            if (!deviceData.ModelName.ToUpperInvariant().Contains("BROTHER"))
            {
                return false;
            }


            // Only the System and SecurePrint model types are rejected here; every other type goes
            // on to the connection check.
            switch (deviceData.ModelType)
            {
                case ModelType.System:
                    return false;
                case ModelType.SecurePrint:
                    return false;
            }

            switch (deviceData.ConnectionType)
            {
                // PreRelease and GeneralRelease connections share the same rejection.
                case ConnectionType.PreRelease:
                case ConnectionType.GeneralRelease:

                    return false;
            }

            // ODM機器の場合はfalseを返す
            if (deviceData.IsSupportOdmTypeDeployment)
            {
                return false;
            }

            return true;
        }
    }
}

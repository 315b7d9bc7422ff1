/*
 * Gives a display object's IP-address-or-USB sort key, or an empty string when the object, its
 * profile or its device information is null.
 */
using System.Reactive.Linq;
using Umbrella.PF.Control.Deploy;
using MassDeploymentTool.Extensions;
using Reactive.Bindings;

namespace MassDeploymentTool.ViewModels;

public static class SettingProfileDispObjHelper
{
    public static string GetIPAddressOrUSBForSorting(
        this SettingProfileDispObj foundDeviceDispObj)
    {
        return foundDeviceDispObj?.SettingProfile?.DeviceInformation?.GetIPAddressOrUSBForSorting() ?? string.Empty;
    }
}

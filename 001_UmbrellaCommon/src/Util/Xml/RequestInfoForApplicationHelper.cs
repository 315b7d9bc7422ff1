/*
 * Turns one application record into an update request object and serializes that request to an XML
 * string. ToRequestInfoForAppliUpdateFile pairs a model block, holding one app entry, with a
 * downloader-settings block. Both blocks are built from the same record, and ToXMLString then
 * hands the finished request to XMLManager.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Umbrella.Common.Data.Update.Application;
using Umbrella.Common.Data.Update.Application.XML;
using Umbrella.Common.Util.Http;

namespace Umbrella.Common.Util.Xml;

internal static class RequestInfoForApplicationHelper
{
    public static string ToXMLString(this RequestInfoForApplication self)
    {
        XMLManager xmlManager = new XMLManager();

        return xmlManager.Serialize(self);
    }

    /// <summary>
    /// Both blocks read ApplicationID from the same record, so the app entry and the downloader
    /// setting always name the same application.
    /// </summary>
    public static RequestInfoForApplication ToRequestInfoForAppliUpdateFile(this ApplicationsInformation application, InspectMode mode = InspectMode.Off)
    {
        var modelInfo = application.ToModelInfo(mode);
        var appDownloadSetting = application.ToAppDownloaderSetting(mode);

        return new RequestInfoForApplication
        {
            AppDownloaderSetting = appDownloadSetting,
            ModelInfo = modelInfo
        };
    }

    /// <summary>
    /// The serial number is a fixed literal, and the app list always holds exactly one entry built
    /// from this same record.
    /// </summary>
    static ModelInformationForRequest ToModelInfo(this ApplicationsInformation application, InspectMode mode = InspectMode.Off) => new ModelInformationForRequest
    {
        SerialNumber = "0001",
        Name = application.ModelName,
        Spec = application.Language,
        AppInfo = new List<AppInfoForRequest>() { application.ToAppInfo() }
    };

    static AppInfoForRequest ToAppInfo(this ApplicationsInformation appVersion) => new AppInfoForRequest
    {
        Id = appVersion.ApplicationID,
        Version = appVersion.Version
    };

    /// <summary>
    /// The inspect mode is sent as its enum's underlying integer value.
    /// </summary>
    static AppDownloaderSettingForRequest ToAppDownloaderSetting(this ApplicationsInformation appVersion, InspectMode mode) => new AppDownloaderSettingForRequest
    {
        AppId = appVersion.ApplicationID,
        InspectMode = (int)mode
    };
}

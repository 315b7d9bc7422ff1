using System;
using System.Configuration;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.Update;
using Umbrella.Common.Data.Update.Application;
using Umbrella.Common.Data.Update.Application.XML;
using Umbrella.Common.Data.Update.Device;
using Umbrella.Common.Util.Xml;
using Logger = Umbrella.Common.Log.Logger;

namespace Umbrella.Common.Util.Http
{
    /// <summary>
    /// Asks the update server whether a newer version exists: the request is the XML of
    /// RequestInfoForApplication, the answer that of ResponseInfoForApplication. The server's base
    /// address is the app.config setting "UpdateServerUrl".
    /// </summary>
    public class UpdateChecker
    {
        private const string DefaultUpdateServerUrl = "http://update.vendor.example/";
        private const string ApplicationCheckPath = "app/check";

        private readonly IWebProxy _proxy;

        public UpdateChecker() : this(null)
        {
        }

        public UpdateChecker(IWebProxy proxy)
        {
            _proxy = proxy;
        }

        private static string ServerUrl(string path)
        {
            var baseUrl = ConfigurationManager.AppSettings["UpdateServerUrl"];
            return (string.IsNullOrEmpty(baseUrl) ? DefaultUpdateServerUrl : baseUrl).TrimEnd('/') + "/" + path;
        }

        /// <summary>
        /// Item1 is whether the server answered (false: no answer or an unreadable one, so the
        /// caller may ask again); Item2 carries the download URL, new version and download time
        /// when the server reports an update.
        /// </summary>
        public async Task<(bool, UpdateInformation)> CheckUpdateAsync(ApplicationsInformation appli, InspectMode inspectMode = InspectMode.Off, CancellationToken? token = null)
        {
            var request = appli.ToRequestInfoForAppliUpdateFile(inspectMode).ToXMLString();
            var (success, responseText) = await new ServerCommunicator().PostAsync(ServerUrl(ApplicationCheckPath), request, _proxy, token, "text/xml").ConfigureAwait(false);
            if (!success || string.IsNullOrEmpty(responseText))
            {
                return (false, new UpdateInformation());
            }

            try
            {
                var updateInfo = new XMLManager().Deserialize<ResponseInfoForApplication>(responseText)?.UpdateInfo;
                if (updateInfo == null)
                {
                    return (false, new UpdateInformation());
                }
                return (true, updateInfo.VersionCheck == VersionCheckResult.UpdateExists
                    ? new UpdateInformation(updateInfo.Path, updateInfo.LatestVersion, updateInfo.DlTime.ToString())
                    : new UpdateInformation());
            }
            catch (InvalidOperationException ex)
            {
                Logger.Error(LogCategory.Update, "Unreadable update server response: " + ex.Message);
                return (false, new UpdateInformation());
            }
        }
    }
}

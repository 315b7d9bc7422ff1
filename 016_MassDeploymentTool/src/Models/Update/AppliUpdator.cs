using System;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Update;
using Umbrella.Common.Data.Proxy;

namespace MassDeploymentTool.Models.Update
{
    /// <summary>
    /// Asks the update server, through the configured proxy, for a newer version of this program.
    /// </summary>
    internal class AppliUpdator : IAppliUpdator
    {
        private const string AppliId = "MassDeploymentTool";
        private const string ModelName = "MassDeploymentToolInstaller";
        private const string Language = "0409";

        /// <summary>
        /// The proxy is rebuilt from the given settings on each call, so a changed proxy applies to
        /// the next check.
        /// </summary>
        public Task<(ApplicationUpdateResult result, string url)> CheckApplicationUpdateAsync(ConfigurationSectionProxy config)
            => ApplicationUpdate.CheckApplicationUpdateAsync(
                ModelName,
                AppliId,
                ApplicationService.ApplicationVersion,
                Language,
                ApplicationUpdate.IsUpdateSupportForMdt,
                ProxyHelper.CreateWebProxy(config));

        public async Task<(bool success, string message)> DownloadLatestApplicationAsync(string url, string folderPath, ConfigurationSectionProxy config, Action<int> progressPercentageAction, CancellationToken cancelToken)
        {
            var (result, filePath) = await ApplicationUpdate.DownloadLatestApplicationAsync(
                url, folderPath, cancelToken, progressPercentageAction, ProxyHelper.CreateWebProxy(config)).ConfigureAwait(false);
            // Only Success counts as success. The downloaded file path is returned as the message
            // either way.
            return (result == CallbackResult.Success, filePath);
        }
    }
}

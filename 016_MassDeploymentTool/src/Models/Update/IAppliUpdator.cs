using System;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Update;

namespace MassDeploymentTool.Models.Update
{
    /// <summary>
    /// Checks for and downloads a newer version of this program; the update pages take one so a
    /// test can hand in its own.
    /// </summary>
    internal interface IAppliUpdator
    {
        Task<(ApplicationUpdateResult result, string url)> CheckApplicationUpdateAsync(ConfigurationSectionProxy config);

        Task<(bool success, string message)> DownloadLatestApplicationAsync(string url, string folderPath, ConfigurationSectionProxy config, Action<int> progressPercentageAction, CancellationToken cancelToken);
    }
}

using System;
using System.Threading;
using Umbrella.Common.Data.Device;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// A device search: each device found is pushed, and the stream completes when it ends.
    /// </summary>
    internal interface IDiscoveryDevices
    {
        IObservable<DeviceData> Search(CancellationToken cancelToken);
    }
}

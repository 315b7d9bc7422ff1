using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// Reads settings back from devices and reports each device's state; registered in
    /// <see cref="Cont"/> at start.
    /// </summary>
    public interface ISettingRetrieveCommanderWrapper
    {
        IObservable<SettingState> Observable { get; }

        int ParallelExecutionCounts { get; set; }

        Task ExecuteAsync(List<SettingRetrieveProfile> profiles, string logFilePath, CancellationToken cancelToken);
    }
}

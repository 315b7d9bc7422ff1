using System;
using System.Threading;
using System.Threading.Tasks;
using Reactive.Bindings;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// The source of the device groups the add-device window lists.
    /// </summary>
    public interface IGroupGetter
    {
        ReactiveCollection<Group> GroupList { get; }

        Task UpdateAsync(Action OnCompleted, CancellationToken? token = null);
    }
}

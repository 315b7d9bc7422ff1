/*
 * Holds a display name, id and client count for binding; the id is fixed after construction, while
 * the name and count can change.
 */
using Reactive.Bindings;

namespace Bralenix.ViewModels.Azure
{
    public class ClientViewModel : Livet.ViewModel
    {
        public readonly string Id;
        public ReactiveProperty<string> Name { get; } = new ReactiveProperty<string>();
        /// <summary>
        /// Gives new subscribers the current value at once and skips repeated equal values.
        /// </summary>
        public ReactiveProperty<int> ClientCount { get; } = new ReactiveProperty<int>(0, ReactivePropertyMode.RaiseLatestValueOnSubscribe | ReactivePropertyMode.DistinctUntilChanged);

        public ClientViewModel(string name, string id, int count)
        {
            Name.Value = name;
            Id = id;
            ClientCount.Value = count;
        }
    }
}

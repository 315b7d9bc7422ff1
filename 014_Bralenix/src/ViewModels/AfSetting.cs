/*
 * Holds a title, content text and a set flag as bindable reactive properties. The constructor
 * fills all three once, and each can be changed afterwards through its Value.
 */
using Reactive.Bindings;

namespace Bralenix.ViewModels
{
    public class AfSetting
    {
        public ReactiveProperty<string> Title { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> Content { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<bool> IsSet { get; } = new ReactiveProperty<bool>(false);

        public AfSetting(
            string title,
            string content,
            bool isSet
            )
        {
            Title.Value = title;
            Content.Value = content;
            IsSet.Value = isSet;
        }
    }
}

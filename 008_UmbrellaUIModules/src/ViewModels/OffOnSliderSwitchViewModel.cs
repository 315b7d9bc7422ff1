/*
 * Holds the state of an on/off slider: whether it is on, whether it can be toggled, and its label.
 * Each is a bindable property initialised from the constructor.
 */
using Livet;
using Reactive.Bindings;

namespace UmbrellaUIModules.ViewModels
{
    public class OffOnSliderSwitchViewModel : ViewModel
    {
        public ReactiveProperty<bool> IsSliderOn { get; }
        public ReactiveProperty<bool> IsSliderEnabled { get; }

        public ReactiveProperty<string> ButtonName { get; }

        public OffOnSliderSwitchViewModel(bool isSliderOn, bool isSliderEnabled, string name)
        {
            this.IsSliderOn = new ReactiveProperty<bool>(isSliderOn);
            this.IsSliderEnabled = new ReactiveProperty<bool>(isSliderEnabled);
            this.ButtonName = new ReactiveProperty<string>(name);
        }
    }
}

/*
 * Holds the dependency flag and password-box visibility from constructor arguments, and a password
 * that starts empty.
 */
using Reactive.Bindings;
using System.Reactive.Linq;

namespace MassDeploymentTool.ViewModels
{
    public class BraleNixDependencySettingViewModel : Livet.ViewModel
    {
        public ReactiveProperty<bool> IsBraleNixDependency { get; }
        public ReactiveProperty<string> Password { get; } = new ReactiveProperty<string>("");
        public ReactiveProperty<bool> IsShowPasswordBox { get; }

        public BraleNixDependencySettingViewModel(bool latestSetting, bool isShowPasswordBox = false) : base()
        {
            this.IsBraleNixDependency = new ReactiveProperty<bool>(latestSetting);
            this.IsShowPasswordBox = new ReactiveProperty<bool>(isShowPasswordBox);
        }
    }
}

/*
 * Hosts the dependency setting in a dialog and reports the chosen flag and password through a
 * callback on OK. OK is disabled only when a password is required, dependency is on and the
 * password is empty.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using Reactive.Bindings;

namespace MassDeploymentTool.ViewModels
{
    public class BraleNixDependencySettingDialogViewModel : Livet.ViewModel
    {
        public BraleNixDependencySettingViewModel BraleNixDependencySettingVM { get; }

        public ReactiveCommand OKCommand { get; }


        public BraleNixDependencySettingDialogViewModel(Action<bool, string> onDetermined, bool needPassword) : base()
        {
            this.BraleNixDependencySettingVM = new BraleNixDependencySettingViewModel(true, needPassword);

            // Each stream recomputes with the other's current value: needPassword true, dependency
            // true and "" gives false; needPassword false always gives true.
            OKCommand = Observable.Merge(this.BraleNixDependencySettingVM.IsBraleNixDependency.Select(dep => needPassword ? dep ? !string.IsNullOrEmpty(this.BraleNixDependencySettingVM.Password.Value) : true : true),
                                         this.BraleNixDependencySettingVM.Password.Select(pass => needPassword ? this.BraleNixDependencySettingVM.IsBraleNixDependency.Value ? !string.IsNullOrEmpty(pass) : true : true)).ToReactiveCommand();

            // The callback receives the values current at execution time.
            this.OKCommand.Subscribe(_ => onDetermined(this.BraleNixDependencySettingVM.IsBraleNixDependency.Value, this.BraleNixDependencySettingVM.Password.Value));
        }
    }
}

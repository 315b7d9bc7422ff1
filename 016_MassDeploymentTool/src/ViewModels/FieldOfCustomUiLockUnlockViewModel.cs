/*
 * Passes a custom UI lock/unlock model's lock flag and both passwords straight to the view, so
 * bindings edit the model directly. It adds no logic of its own.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.ViewModels;
using Reactive.Bindings;

namespace MassDeploymentTool.ViewModels
{
	public class FieldOfCustomUiLockUnlockViewModel : PropertyChangedObservableViewModel
	{
		private readonly ModeCustomUiLockUnlock model;
		public ReactiveProperty<bool> IsLock => model.IsLock;
		public ReactiveProperty<string> LockPassword => model.LockPassword;
		public ReactiveProperty<string> UnlockPassword => model.UnlockPassword;

		public FieldOfCustomUiLockUnlockViewModel(ModeCustomUiLockUnlock modeCustomUiLockUnlock)
		{
			model = modeCustomUiLockUnlock;
			OnPropertyInitialized();
		}
	}
}

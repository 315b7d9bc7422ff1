/*
 * Exposes the password fields of a ModePasswordSettings model to the view by returning the model's
 * own ReactiveProperty instances, so edits in the view land directly in the model.
 */
using MassDeploymentTool.Models;
using Reactive.Bindings;

namespace MassDeploymentTool.ViewModels
{
	/// <summary>
	/// パスワード画面のViewModel
	/// </summary>
	public class FieldOfPasswordSettingsViewModel : PropertyChangedObservableViewModel
	{
		private readonly ModePasswordSettings model;
		/// <summary>
		/// 初期化状態としてパスワードを変更を表示するかどうか
		/// </summary>
		public ReactiveProperty<bool> IsForFactorySetting => this.model.IsForFactorySetting;

		/// <summary>
		/// パスワード画面の入力値（新パスワード）
		/// </summary>
		public ReactiveProperty<string> NewPassword => this.model.NewPassword;

		/// <summary>
		/// パスワード画面の入力値（新パスワード（確認））
		/// </summary>
		public ReactiveProperty<string> NewPasswordConfirmed => this.model.NewPasswordConfirmed;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FieldOfPasswordSettingsViewModel(ModePasswordSettings modePasswordSettings)
		{
			// The model is assigned before OnPropertyInitialized because every exposed property
			// reads this.model, and the base class starts relaying property changes from that
			// call.
			this.model = modePasswordSettings;
			OnPropertyInitialized();
		}
	}
}

using Livet;
using Reactive.Bindings;
using System;

namespace MassDeploymentTool.ViewModels
{
	/// <summary>
	/// EULA 画面の ViewModel クラス
	/// </summary>
	public class EulaWindowViewModel : ViewModel
	{

		/// <summary>
		/// 同意チェックの選択状態
		/// </summary>
		public ReactiveProperty<bool> AgreementSelectedState { get; set; } = new ReactiveProperty<bool>();

		/// <summary>
		/// 「OK」ボタンの Command
		/// </summary>
		public ReactiveCommand OkCommand { get; }
		/// <summary>
		/// 「Cancel」ボタンの Command
		/// </summary>
		public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="EulaAccepted">「OK」ボタンが押下したときのイベント</param>
		/// <param name="EulaRejected">「Cancel」ボタンが押下したときのイベント</param>
		public EulaWindowViewModel(Action EulaAccepted, Action EulaRejected)
		{
			// OK stays disabled until the agreement box is checked; the initial value true is used
			// only before the first notification.
			OkCommand = AgreementSelectedState.ToReactiveCommand(true);
			OkCommand.Subscribe(EulaAccepted);
			// The callers' actions run on each press; this view model does not close the window
			// itself.
			CancelCommand.Subscribe(EulaRejected);
		}
	}
}

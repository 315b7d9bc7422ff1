/*
 * Drives a progress window that applies an action to each SettingProfileDispObj in parallel on a
 * pool thread, counts processed items for display, and closes itself when done or on error.
 * Cancellation signals a shared token: items not yet started skip the action but are still
 * counted. When no action throws, CurrentSettingProfileDispObjCount therefore ends at
 * AllSettingProfileDispObjCount.
 */
using Livet;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MassDeploymentTool.ViewModels
{
	/// <summary>
	/// 最新の設定情報に更新しているウィンドウを表示するためのViewModelクラス
	/// </summary>
	public class RenewSettingDispWindowViewModel : ViewModel
	{
		/// <summary>
		/// 最新の設定情報に更新処理をキャンセルするためのCommand
		/// </summary>
		public ReactiveCommand<bool> CancelCommand { get; } = new ReactiveCommand<bool>();

		/// <summary>
		/// キャンセル機能を使用して更新処理を中断するためのキャンセルトークンの取得用変数
		/// </summary>
		private readonly CancellationTokenSource CancellationSource = new CancellationTokenSource();

		/// <summary>
		/// 更新処理のカウントの参照の競合を防止するためのロックオブジェクト
		/// </summary>
		private object CountUpLockObject { get; } = new object();

		/// <summary>
		/// 現在までに処理した更新の回数を表示するClass
		/// </summary>
		public ReactiveProperty<int> CurrentSettingProfileDispObjCount { get; } = new ReactiveProperty<int>(0);

		/// <summary>
		/// 更新前の状態で表示されているデバイスの台数を表示するClass
		/// </summary>
		public int AllSettingProfileDispObjCount { get; }

		/// <summary>
		/// 画面を閉じるためのCommand
		/// </summary>
		public ReactiveCommand CloseWindow { get; } = new ReactiveCommand();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="settingProfiles">更新前に表示されているデバイスの設定情報</param>
		/// <param name="doAction">更新を行うためのLambda</param>
		public RenewSettingDispWindowViewModel(IEnumerable<SettingProfileDispObj> settingProfiles,
			Action<SettingProfileDispObj, CancellationToken?> doAction)
		{
			// settingProfiles is enumerated here and again by Parallel.ForEach, so it must yield
			// the same items both times.
			this.AllSettingProfileDispObjCount = settingProfiles.Count();
			this.CancelCommand.Subscribe(doseCloseWindow =>
			{
				// Once processing has finished, cancel does nothing. Otherwise it signals the
				// token, and it closes the window only when the argument is true.
				if (IsCancellationSourceDisposed)
				{
					return;
				}

				this.CancellationSource.Cancel();
				if (doseCloseWindow)
				{
					this.CloseWindow.Execute();
				}
			});

			//処理を大きく分けて4つ
			//1.更新処理ステータスの処理
			//2.更新処理ステータスをUI側に送信（途中経過状態から終了状態に切り替わる）
			//3.更新処理を行い、カウントを増やす
			//4.更新処理無事終了し、ウィンドウを閉じる
			Observable.Return(1, TaskPoolScheduler.Default)
			.Do(_ =>
			{
				// Example: with 3 profiles and cancel pressed after the first finishes, the other
				// two skip doAction, but CountUp still takes the count to 3.
				Parallel.ForEach(settingProfiles, settingProfile =>
				{
					if (!this.CancellationSource.IsCancellationRequested)
					{
						doAction?.Invoke(settingProfile, this.CancellationSource.Token);
					}
					this.CountUp();
				});
			})
			//Do直後にcontinuewithスレッドに切り替わらないためコンテキスト情報が存在しない状態になってしまうのでUIスレッドに強制切り替えさせるオペレータ
			//遷移先はViewModel
			.ObserveOn(SynchronizationContext.Current)
			.Subscribe((x) =>
			{
				// SynchronizationContext.Current is captured when the constructor runs, so both
				// completion and error are handled on the constructing thread's context. Both
				// paths mark processing as ended and close the window.
				this.IsCancellationSourceDisposed = true;
				this.CloseWindow.Execute();
			},
			(ex) =>
			{
				this.IsCancellationSourceDisposed = true;
				this.CloseWindow.Execute();
			});
		}

		/// <summary>
		/// 現在処理した更新の回数のインクリメント処理
		/// </summary>
		private void CountUp()
		{
			// MEMO : 並列処理のためIncorrectなカウントが増加しないように排他制御する
			lock (this.CountUpLockObject)
			{
				// Value += 1 is a read followed by a write, so without the lock two threads could
				// read the same value and lose one increment.
				this.CurrentSettingProfileDispObjCount.Value += 1;
			}
		}

		/// <summary>
		/// Cancellation用インスタンスにDisposeを実行したか
		/// </summary>
		/// <value></value>
		private bool IsCancellationSourceDisposed { get; set; }
	}
}

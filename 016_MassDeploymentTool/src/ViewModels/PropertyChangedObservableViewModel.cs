/*
 * Base view model that republishes the names of changed ReactiveProperty members through
 * PropertyChangedObservable, once a derived class calls OnPropertyInitialized after its properties
 * are ready.
 */
using Livet;
using MassDeploymentTool.Models;
using Reactive.Bindings;
using System;
using System.Reactive.Subjects;

namespace MassDeploymentTool.ViewModels
{
	/// <summary>
	/// PropertyChange 購読するオブジェクトを持つ ViewModel のベースクラス
	/// </summary>
	public class PropertyChangedObservableViewModel : ViewModel
	{
		private bool disposedValue = false;
		private Subject<string> PropertyChangedSubject { get; } = new Subject<string>();
		/// <summary>
		/// プロパティ変更を購読するためのオブジェクト
		/// </summary>
		public IObservable<string> PropertyChangedObservable => this.PropertyChangedSubject;
		/// <summary>
		/// 当該インスタンスが初期化完了したことを通知するメソッド
		/// </summary>
		protected void OnPropertyInitialized()
		{
			// Nothing is emitted until this is called. Each call adds another subscription, so a
			// second call would relay every name twice.
			this.ReactivePropertyChangedObservable().Subscribe(propertyName => this.PropertyChangedSubject.OnNext(propertyName));
		}
		protected override void Dispose(bool disposing)
		{
			if (!this.disposedValue)
			{
				if (disposing)
				{
					// The subject is disposed only once, and base.Dispose runs only on that first
					// call.
					this.PropertyChangedSubject.Dispose();
				}
				this.disposedValue = true;
				base.Dispose(disposing);
			}
		}
	}
}

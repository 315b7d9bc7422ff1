/*
 * Wraps a Group for display. Each device in the group becomes a FoundDeviceDispObj, and any
 * property change on one of them recomputes whether at least one item is selected and publishes
 * that through IsAnySelected.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.ViewModels.AddDevice;
using Reactive.Bindings;
using System;
using System.Globalization;
using System.Linq;
using System.Reactive.Subjects;
using Umbrella.Common.Data.Device;
using static MassDeploymentTool.Models.Group;

namespace MassDeploymentTool.ViewModels
{
	/// <summary>
	/// グループVM
	/// </summary>
	public class GroupViewModel : Livet.ViewModel
	{
		/// <summary>
		/// グループデータ
		/// </summary>
		private Group _group;

		/// <summary>
		/// グループ名
		/// </summary>
		public string GroupName => this._group.GroupName;

		/// <summary>
		/// カテゴリー
		/// </summary>
		public CategoryType Category => this._group.Category;

		/// <summary>
		/// デバイス台数
		/// </summary>
		public string Number { get; }

		/// <summary>
		/// 検索されたデバイスの表示オブジェクト
		/// </summary>
		public ReadOnlyReactiveCollection<FoundDeviceDispObj> FoundDeviceDispObjs { get; }

		/// <summary>
		/// A plain Subject keeps no last value, so subscribers to IsAnySelected see only the values
		/// raised after they subscribe.
		/// </summary>
		private readonly Subject<bool> isAnySelectedSubject = new Subject<bool>();
		public IObservable<bool> IsAnySelected => this.isAnySelectedSubject;

		/// <summary>
		/// コントロール データを初期化する。
		/// </summary>
		/// <param name="group"></param>
		public GroupViewModel(Group group)
		{
			if (group == null)
			{
				throw new ArgumentNullException(nameof(group));
			}

			this._group = group;

			//	検索されたデバイスの表示オブジェクト
			this.FoundDeviceDispObjs = group.DeviceDatas
				.ToReadOnlyReactiveCollection(dp => this.CreateFoundDeviceDispObj(dp));
			// The count is formatted once here and is not recomputed later.
			Number = group.DeviceDatas.Count.ToString(CultureInfo.CurrentCulture);
		}

		public FoundDeviceDispObj CreateFoundDeviceDispObj(DeviceData deviceData)
		{
			var ffdo = new FoundDeviceDispObj(deviceData);

			// Every property change, not only a selection change, rescans the whole collection.
			// For example, with three items of which one is selected, the subject emits true.
			ffdo.PropertyChangedObservable.Subscribe(propertyName =>
			{
				this.isAnySelectedSubject.OnNext(this.FoundDeviceDispObjs.Any(o => o.IsSelected.Value));
			});

			return ffdo;
		}
	}
}

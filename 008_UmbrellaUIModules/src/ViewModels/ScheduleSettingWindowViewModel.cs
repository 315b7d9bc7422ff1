/*
 * Window-side state for editing a Schedule. The constructor copies a given schedule into bindable
 * reactive properties. Get builds a new Schedule from the current values. Each call to Get returns
 * a separate object, so the schedule passed in is never modified.
 */
using Livet;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using UmbrellaUIModules.Models;

namespace UmbrellaUIModules.ViewModels
{
	/// <summary>
	/// スケジュール設定ウィンドウのデータバインディング用ViewModelクラス
	/// </summary>
	public class ScheduleSettingWindowViewModel : ViewModel
	{
		/// <summary>
		/// 周期設定かどうか
		/// </summary>
		public ReactiveProperty<bool> IsCycle { get; }

		/// <summary>
		/// スケジュール設定タイプ
		/// </summary>
		public ReactiveProperty<ScheduleType> SettingType { get; }

		/// <summary>
		/// 毎時間
		/// </summary>
		public ReactiveProperty<int> EveryHour { get; }

		/// <summary>
		/// 毎時間の最小値
		/// </summary>
		public ReactiveProperty<int> EveryHourMin { get; }

		/// <summary>
		/// 毎時間の最大値
		/// </summary>
		public ReactiveProperty<int> EveryHourMax { get; }

		/// <summary>
		/// 月ごとに何日
		/// </summary>
		public ReactiveProperty<int> MonthlyDate { get; }

		/// <summary>
		/// 月ごとの最小値
		/// </summary>
		public ReactiveProperty<int> MonthlyDateMin { get; }

		/// <summary>
		/// 月ごとの最大値
		/// </summary>
		public ReactiveProperty<int> MonthlyDateMax { get; }

		/// <summary>
		/// 処理開始時刻
		/// </summary>
		public ReactiveProperty<DateTime> StartTime { get; }

		/// <summary>
		/// 処理開始時刻の最小値
		/// </summary>
		public ReactiveProperty<DateTime> StartTimeMin { get; }

		/// <summary>
		/// 処理開始時刻の最大値
		/// </summary>
		public ReactiveProperty<DateTime> StartTimeMax { get; }
		/// <summary>
		/// 週ごとの曜日
		/// </summary>
		public ReactiveProperty<string> SelectedWeekly { get; }
		/// <summary>
		/// 曜日のリスト
		/// </summary>
		public List<string> DayOfWeeks { get; } = Enum.GetValues(typeof(DayOfWeek))
			.Cast<DayOfWeek>()
			.Select(d => d.ToString())
			.ToList();

		/// <summary>
		/// ViewModelコンストラクタ
		/// </summary>
		/// <param name="scedule">初期表示するスケジュール</param>
		public ScheduleSettingWindowViewModel(Schedule scedule = null)
		{
			// With no schedule passed, the initial values are whatever a new Schedule holds by
			// default.
			var s = scedule ?? new Schedule();
			IsCycle = new ReactiveProperty<bool>(s.Type == Schedule.ScheduleType.Cycle);
			// ParseTypeEnum maps a Cycle type to Everyday, because the cycle case is carried
			// separately by IsCycle.
			SettingType = new ReactiveProperty<ScheduleType>(ParseTypeEnum(s.Type));
			EveryHour = new ReactiveProperty<int>(s.CycleHour);
			// These limits are exposed only for binding. GetSchedule copies EveryHour and
			// MonthlyDate without checking them against the limits.
			EveryHourMin = new ReactiveProperty<int>(1);
			EveryHourMax = new ReactiveProperty<int>(999);
			MonthlyDate = new ReactiveProperty<int>(s.MonthlyDay);
			MonthlyDateMin = new ReactiveProperty<int>(1);
			MonthlyDateMax = new ReactiveProperty<int>(31);
			StartTime = new ReactiveProperty<DateTime>(s.StartingTime);
			// Both bounds fall on the same date, from 00:00 to 23:59, so they limit only the time
			// of day.
			StartTimeMin = new ReactiveProperty<DateTime>(new DateTime(1, 1, 2, 0, 0, 0));
			StartTimeMax = new ReactiveProperty<DateTime>(new DateTime(1, 1, 2, 23, 59, 0));
			SelectedWeekly = new ReactiveProperty<string>(s.Weekly.ToString());
		}
		/// <summary>
		/// 設定内容からスケジュールを取得する
		/// </summary>
		public Schedule Get()
		{
			return GetSchedule();
		}
		private ScheduleType ParseTypeEnum(Schedule.ScheduleType type)
		{
			switch (type)
			{
				case Schedule.ScheduleType.Everyday:
					return ScheduleType.Everyday;
				case Schedule.ScheduleType.Weekly:
					return ScheduleType.Weekly;
				case Schedule.ScheduleType.Monthly:
					return ScheduleType.Monthly;
				// Cycle and any value not listed fall back to Everyday.
				default:
					return ScheduleType.Everyday;
			}
		}
		private Schedule GetSchedule()
		{

			// Fields that the chosen branch does not set keep Schedule's defaults. For example, a
			// Cycle result never gets StartingTime.
			var ret = new Schedule();
			if (IsCycle.Value)
			{
				ret.Type = Schedule.ScheduleType.Cycle;
				ret.CycleHour = EveryHour.Value;
			}
			else
			{
				// The start time applies to every non-cycle type, set before the type-specific
				// fields.
				ret.StartingTime = StartTime.Value;
				switch (SettingType.Value)
				{
					case ScheduleType.Everyday:
						ret.Type = Schedule.ScheduleType.Everyday;
						break;
					case ScheduleType.Weekly:
						ret.Type = Schedule.ScheduleType.Weekly;
						// Enum.Parse throws if the text is not a DayOfWeek name.
						ret.Weekly = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), this.SelectedWeekly.Value);
						break;
					case ScheduleType.Monthly:
						ret.Type = Schedule.ScheduleType.Monthly;
						ret.MonthlyDay = MonthlyDate.Value;
						break;
				}
			}
			return ret;

		}



	}
}

/*
 * Backs a dialog that creates a group, adds a subgroup or renames one, and returns the edited
 * group to the caller. The constructor picks the title and label texts from the mode and works on
 * a deep copy of the given group. SaveCommand is enabled only for a non-blank name and accepts
 * only a name not found in the supplied list. GetGroupInfo is read after the dialog closes.
 */
using Bralenix.Models;
using Bralenix.Properties;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Collections.Generic;
using System.Windows;
using Reactive.Bindings;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.ConfigurationControl;
using Bralenix.Models.Configurations;

namespace Bralenix.ViewModels
{
	public class EditGroupDialogViewModel : Livet.ViewModel
	{
		#region プロパティ

		/// <summary>
		/// Copy made by DeepCopyHelper. GetGroupInfo writes the typed name into it and returns it,
		/// and settings updates refresh its DeviceId.
		/// </summary>
		private ConfigurationSectionStaticGroup InitialGroupInfo { get; }
		private bool IsAccept { get; set; }

		public ReactiveCommand SaveCommand { get; }

		public ReactiveProperty<string> GroupName { get; }

		/// <summary>
		/// ダイアログのタイトル
		/// </summary>
		public ReactiveProperty<string> Title { get; } = new ReactiveProperty<string>( string.Empty );
		/// <summary>
		/// ダイアログに表示するグループ名の説明
		/// </summary>
		public ReactiveProperty<string> DescriptionGroupName { get; } = new ReactiveProperty<string>( string.Empty );

		/// <summary>
		/// 選択機器をグループに登録するかどうか
		/// </summary>
		public ReactiveProperty<bool> NeedAddSelectedDevicesToGroup { get; } = new ReactiveProperty<bool>(true);

		/// <summary>
		/// 「選択中の機器をこのグループに登録する」選択肢の表示・非表示
		/// </summary>
		public ReactiveProperty<Visibility> AddSelectedVisibility { get; } = new ReactiveProperty<Visibility>( Visibility.Collapsed );

		/// <summary>
		/// アプリケーション設定更新通知
		/// </summary>
		public IObservable<( CallbackResult, bool )>? UpdateApplicationSettingObservable { get; set; }

		/// <summary>
		/// アプリケーション設定更新通知購読解除
		/// </summary>
		public IDisposable UpdateApplicationSettingSubscribe { get; }

		#endregion

		public EditGroupDialogViewModel( ConfigurationSectionStaticGroup groupInfo,
										 IEnumerable<string> groupNames,
										 int selectedDeviceCount,
										 CreateNoteGroupOrRenameEnum createEnum,
										 Action? closeWindowAction,
										 Action? displayErrorMessageAction )
		{
			if( createEnum is CreateNoteGroupOrRenameEnum.Rename )
			{
				Title.Value = Resources.EditGroupDlg_Title_Rename;
				DescriptionGroupName.Value = Resources.EditGroupDlg_Lable_Name;
			}
			else if( createEnum is CreateNoteGroupOrRenameEnum.NewGroup )
			{
				Title.Value = Resources.Common_Text_New_Group;
				DescriptionGroupName.Value = Resources.EditGroupDlg_Lable_Name;
			}
			else if( createEnum is CreateNoteGroupOrRenameEnum.NewSubGroup )
			{
				Title.Value = Resources.Common_Text_Add_SubGroup;
				DescriptionGroupName.Value = Resources.EditGroupDlg_SubGroup_Name;
			}

			if( createEnum is not CreateNoteGroupOrRenameEnum.Rename )
			{
				// The option shows only when at least one device is selected; in Rename mode it
				// stays Collapsed.
				AddSelectedVisibility.Value = selectedDeviceCount > 0 ? Visibility.Visible : Visibility.Collapsed;
			}

			InitialGroupInfo = DeepCopyHelper.DeepCopy( groupInfo );

			GroupName = new ReactiveProperty<string>(InitialGroupInfo.GroupName);
			SaveCommand = GroupName
				.Select(n => !string.IsNullOrWhiteSpace(n))
				.ToReactiveCommand();
			SaveCommand
				.Subscribe( _ =>
				{
					// Uses default string equality, so the match is exact and case-sensitive; any
					// name present in groupNames, including an unchanged current name, triggers
					// the error and leaves the dialog open.
					if( groupNames.Contains( GroupName.Value ) )
					{
						// 重複しているグループ名の場合はエラーを出して終了
						displayErrorMessageAction?.Invoke();
						return;
					}
					// Set before closing so GetGroupInfo, called afterwards, reports acceptance.
					IsAccept = true;
					closeWindowAction?.Invoke();
				} );

			UpdateApplicationSettingObservable = DbModule.Current.UpdateApplicationSettingObservable;
			UpdateApplicationSettingSubscribe = UpdateApplicationSettingObservable
				.ObserveOn( System.Windows.Application.Current.Dispatcher )
				.Subscribe( x =>
				{
					// 変更通知
					if( x.Item1 is CallbackResult.Success )
					{
						// 対象のグループ設定を最新化
						var loader = new ConfigurationFileLoader();
						var (controlitem, isLoaded, _) = loader.LoadDefaultConfigurationControl();

						if (isLoaded)
						{
							ConfigurationSectionStaticGroup group = controlitem.SectionStaticGroup.FirstOrDefault(g => g.Id == InitialGroupInfo.Id);

							if (group is not null)
							{
								// Only DeviceId is refreshed; the name being typed is not touched.
								ConfigurationPropertySetHelper.CheckAndSet( InitialGroupInfo, g => g.DeviceId, group.DeviceId );
							}
						}
					}
				} );
		}

		public (bool IsAccept, bool AddSelectedDevice, ConfigurationSectionStaticGroup? GroupInfo) GetGroupInfo()
		{
			if( IsAccept is false )
			{
				return ( false, false, null );
			}

			ConfigurationPropertySetHelper.CheckAndSet( InitialGroupInfo, g => g.GroupName, GroupName.Value );
			// For example, Rename mode or zero selected devices gives false even if the checkbox
			// is ticked.
			return ( IsAccept, NeedAddSelectedDevicesToGroup.Value && AddSelectedVisibility.Value == Visibility.Visible, InitialGroupInfo );
		}
	}
}

/*
 * Presents a ModeSolutionLicenseManagement model to the view. The license selection, file path,
 * codes, result folder, validity flag and check command are the model's own objects passed
 * straight through. The two browse commands are owned here and write the chosen path back into the
 * model's properties.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.Properties;
using Reactive.Bindings;
using System.Collections.Generic;

namespace MassDeploymentTool.ViewModels
{
	/// <summary>
	/// 項目：ソリューションライセンス管理画面のViewModel
	/// </summary>
	public class FieldOfSolutionLicenseManagementViewModel : PropertyChangedObservableViewModel
	{
		private readonly ModeSolutionLicenseManagement model;

		/// <summary>
		/// ライセンス登録タイプ
		/// </summary>
		public ReactiveProperty<ModeSolutionLicenseManagement.LicenseType> LicenseSelection =>
			this.model.LicenseSelection;

		/// <summary>
		/// ライセンスファイルパス
		/// </summary>
		public ReactiveProperty<string> LicenseFilePath =>
			this.model.LicenseFilePath;

		/// <summary>
		/// ライセンスコード一覧
		/// </summary>
		public ReactiveProperty<List<string>> LicenseCodes =>
			this.model.LicenseCodes;

		/// <summary>
		/// 保存先フォルダパス
		/// </summary>
		public ReactiveProperty<string> ResultFolderPath =>
			this.model.ResultFolderPath;

		/// <summary>
		/// 正常な形式の入力かが判定されるか
		/// </summary>
		public ReadOnlyReactiveProperty<bool> IsLicenseCodeCorrect =>
			this.model.IsLicenseCodeCorrect;

		/// <summary>
		/// 確認ボタンのコマンド
		/// </summary>
		public ReactiveCommand JudgeLicenseCodeCommand =>
			this.model.JudgeLicenseCodeCommand;

		/// <summary>
		/// 「[...]」ボタンのCommand
		/// ライセンスファイル保存先選択画面の表示するためのコマンド。
		/// </summary>
		public ReactiveCommand SelectLicenseFileCommand { get; } =
			new ReactiveCommand();

		/// <summary>
		/// 「[...]」ボタンのCommand
		/// 結果保存先フォルダ選択画面の表示するためのコマンド。
		/// </summary>
		public ReactiveCommand SelectResultFolderCommand { get; } =
			new ReactiveCommand();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public FieldOfSolutionLicenseManagementViewModel(ModeSolutionLicenseManagement modeSolutionLicenseManagement)
		{
			this.model = modeSolutionLicenseManagement;
			// Called only after the model is set, because the forwarded properties read it once
			// the base class starts relaying changes.
			OnPropertyInitialized();

			// Opens a file dialog limited to the Lic extension type. A null return leaves the
			// existing path untouched. A chosen path is written into LicenseFilePath, which is the
			// model's instance, so the model sees it directly.
			this.SelectLicenseFileCommand.Subscribe(() =>
			{
				List<ExtType> formats = new List<ExtType>();
				formats.Add(ExtType.Lic);

				// 		ダイアログを表示し、選択したファイル情報を取得する
				string savefilePath = StandardFileDialogService.OpenFile(formats, Resources.MAIN_PROFILE_LIST_HEADER_SETTINGFILE, null);
				// 		pathがnullでなければ、パスを設定
				if (savefilePath != null)
				{
					this.LicenseFilePath.Value = savefilePath;
				}
			});

			// Same pattern for the result folder: a null path from the folder dialog keeps the
			// previous value.
			this.SelectResultFolderCommand.Subscribe(() =>
			{
				// 		ダイアログを表示しパスを取得する
				string resultFolderPath = StandardFileDialogService.OpenDirectory(null);
				// 		pathがnullでなければ、パスを設定
				if (resultFolderPath != null)
				{
					this.ResultFolderPath.Value = resultFolderPath;
				}
			});
		}
	}
}

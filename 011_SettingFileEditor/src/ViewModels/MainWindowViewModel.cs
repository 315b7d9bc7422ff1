/*
 * Drives the main editor window: it opens a setting file (.dat, .dpk or .edpk), checks it, loads
 * its JSON into NodeManager's tree, and writes the edited tree back through SettingFileMaker. In
 * advanced mode the data and password come from AdvancedModeManager rather than a file, and Apply
 * hands the rebuilt archive back to it and exits the process. Loading fills shared state that
 * saving later reads: _dpkFileManager, _edpkPassword, the Mapply key snapshots and the imported
 * CSV arrays. Before opening another file or closing, CheckFileSaveAsync compares the tree with
 * those snapshots and may ask the user to save first.
 */
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using SettingFileEditor.Models;
using SettingFileEditor.Services;
using SettingFileEditor.Services.FileDialogs;
using SettingFileEditor.Services.InputPassword;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Util;
using UmbrellaUIModules.Models;
using ssp = SettingFileEditor.Properties;
using Application = System.Windows.Application;
using static SettingFileEditor.Services.WindowServiceCommon;

namespace SettingFileEditor.ViewModels
{
	public class MainWindowViewModel
	{
		public bool IsAdvancesMode { get; }

		public JsonNodeCollectionManager NodeManager { get; } = new JsonNodeCollectionManager();
		public ReactiveProperty<string> FilterText { get; } = new ReactiveProperty<string>();
		public ReactiveProperty<string> FilePath { get; } = new ReactiveProperty<string>();
		public ReactiveProperty<string> FileName { get; } = new ReactiveProperty<string>();
		public ReactiveProperty<string> WindowTitle { get; } = new ReactiveProperty<string>();
		/// <summary>
		/// Subscribers get the current value at once and then only real changes; the value is
		/// persisted in WindowClose and restored in the constructor.
		/// </summary>
		public ReactiveProperty<bool> IsActiveMapplyMode { get; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);
		/// <summary>
		/// Only toggled, never read here: each load flips it so that subscribers see a change even
		/// though DistinctUntilChanged is set.
		/// </summary>
		public ReactiveProperty<bool> FlagFileReloaded { get; } = new ReactiveProperty<bool>(false, ReactivePropertyMode.DistinctUntilChanged | ReactivePropertyMode.RaiseLatestValueOnSubscribe);

		public ReactiveCommand ExitCommand { get; } = new ReactiveCommand();
		public ReactiveCommand OpenSettingFileCommand { get; } = new ReactiveCommand();
		/// <summary>
		/// Save, SaveAs and Apply are created in the constructor from AnyCheckedObservable with
		/// initial value false, so they stay disabled until the tree reports a checked node.
		/// </summary>
		public ReactiveCommand SaveCommand { get; }
		public ReactiveCommand SaveAsCommand { get; }
		public ReactiveCommand ApplyCommand { get; }
		public ReactiveCommand UncheckSpecificKeyCommand { get; } = new ReactiveCommand();
		public ReactiveCommand OpenExportDialogCommand { get; }
		public ReactiveCommand OpenImportMapplyCsvCommand { get; }
		public ReactiveCommand ShowMapplyInformationCommand { get; } = new ReactiveCommand();

		/// <summary>
		/// Mapply key values captured at the last load; AnyChangedMapplyKey compares the current
		/// keys against this list.
		/// </summary>
		private List<string> _mapplyKeyList = new List<string>();
		/// <summary>
		/// Property values captured when advanced mode loads; only AnyChangedPropertyValue reads
		/// it.
		/// </summary>
		private List<string> _propertyValueList = new List<string>();
		/// <summary>
		/// Holds the password only after an .edpk load or in advanced mode; .dat and .dpk loads set
		/// it to null, and each save replaces it with the maker's password.
		/// </summary>
		private string _edpkPassword;

		/// <summary>
		/// One imported CSV array per JSON path; ReadMapplyCsv replaces an entry that has the same
		/// path, and every load empties the list.
		/// </summary>
		private List<JArray> _mapplyCsvImportList = new List<JArray>();

		/// <summary>
		/// Assigned by .dpk and .edpk loads and by SetAdvancedMode; a .dat load does not replace
		/// it.
		/// </summary>
		private DpkFileManager _dpkFileManager;
		private readonly ExportWindowService _exportWindowService;
		private AdvancedModeManager _advancedModeManager = new AdvancedModeManager();
		/// <summary>
		/// Key items of the loaded file, refreshed after every open and every non-advanced save; it
		/// stays null until one of these runs.
		/// </summary>
		private List<NodeValueInformation> _originalMapplyKeyItems;

		public MainWindowViewModel(ExportWindowService exportWindowService, bool isAdvancesMode)
		{
			_exportWindowService = exportWindowService;

			SaveCommand = NodeManager.AnyCheckedObservable.ToReactiveCommand(false);
			// The handler starts the async save and returns without awaiting the task.
			SaveCommand.Subscribe(x => SaveExecuteAsync().ConfigureAwait(true));

			SaveAsCommand = NodeManager.AnyCheckedObservable.ToReactiveCommand(false);
			SaveAsCommand.Subscribe(x => SaveAsExecuteAsync("").ConfigureAwait(true));

			ApplyCommand = NodeManager.AnyCheckedObservable.ToReactiveCommand(false);
			ApplyCommand.Subscribe(x => ApplyExecuteAsync().ConfigureAwait(true));

			ExitCommand.Subscribe(x => WindowClose());
			OpenSettingFileCommand.Subscribe(x => OpenSettingFileExecuteAsync(null).ConfigureAwait(true));

			// FilePath starts null and raises its value on subscribe, so export and import stay
			// disabled until a file is loaded; advanced mode enables them by setting FilePath to
			// "".
			OpenExportDialogCommand = FilePath.Select(path => path != null).ToReactiveCommand(true);
			OpenExportDialogCommand.Subscribe(_ => OpenExportDialogExecute());

			UncheckSpecificKeyCommand.Subscribe(_ => NodeManager.UncheckSpecificKey(true));

			// This runs immediately on subscribe, while IsAdvancesMode is still false; in advanced
			// mode the later change of FilePath from null to "" runs it again.
			FilePath.Subscribe(x => SetFileNameParts());

			OpenImportMapplyCsvCommand = FilePath.Select(path => path != null).ToReactiveCommand(true);
			OpenImportMapplyCsvCommand.Subscribe(_ => OpenImportMapplyCsvExecute());

			IsAdvancesMode = isAdvancesMode;
			// The early return means advanced mode neither restores the saved Mapply setting nor
			// wires the information command, and only advanced mode wires the filter.
			if (isAdvancesMode)
			{
				SetAdvancedMode();
				return;
			}

			IsActiveMapplyMode.Value = Properties.Settings.Default.IsActiveMapplyMode;
			ShowMapplyInformationCommand.Where(_ => IsActiveMapplyMode.Value).Subscribe(_ => ShowInformationMessage(ssp.Resources.EDITOR_CREATE_DYNAMIC_REFERENCING_NOTE));
		}


		private void SetAdvancedMode()
		{
			// Environment.Exit ends the process, so the code below never runs with missing data.
			if (!_advancedModeManager.GetAdvancedModeData())
			{
				ShowErrorMessage(ssp.Resources.EDITOR_IMPORT_ERROR_MESSAGE + "\r\n" + ssp.Resources.EDITOR_AUTO_CLOSE_MESSAGE);
				Environment.Exit(0);
			}

			var settingData = _advancedModeManager.GetSettingData();
			var edpkPassword = _advancedModeManager.GetPassword();

			if (settingData == null || edpkPassword == null)
			{
				ShowErrorMessage(ssp.Resources.EDITOR_IMPORT_ERROR_MESSAGE + "\r\n" + ssp.Resources.EDITOR_AUTO_CLOSE_MESSAGE);
				Environment.Exit(0);
			}

			_edpkPassword = edpkPassword;
			// A non-null but empty path enables the path-dependent commands and makes a
			// save-before-close go through the Save As dialog.
			FilePath.Value = "";

			_dpkFileManager = new DpkFileManager(settingData, edpkPassword);

			var openingJsonText = MapplyJsonConverter.ConvertToOpen(_dpkFileManager.SettingJson);
			var openingJson = JsonUtil.ParseToJObjectWoTimeZoneConversion(openingJsonText);

			// The converted JSON must contain a top-level settings object; otherwise an exception
			// is thrown from the constructor.
			if (openingJson.SelectToken("$.settings") == null)
			{
				throw new Exception(ssp.Resources.Common_DeviceResult_Error_InvalidFile);
			}

			FlagFileReloaded.Value = !FlagFileReloaded.Value;
			NodeManager.Clear();
			NodeManager.Load(openingJsonText);

			_mapplyKeyList = new List<string>();
			_mapplyCsvImportList = new List<JArray>();

			_originalMapplyKeyItems = new List<NodeValueInformation>();
			// Snapshot for AnyChangedPropertyValue, taken straight after loading so that unedited
			// values compare equal.
			_propertyValueList = NodeManager.GetPropertyValuePathList()?.Select(node => node.NodeValue)?.ToList();

			// Skip(1) drops the value raised on subscribe; Throttle filters only after one second
			// without typing; ObserveOn returns to the context captured here so the tree is
			// filtered on that thread.
			FilterText.Skip(1) 
				.Throttle(TimeSpan.FromSeconds(1))
				.ObserveOn(System.Threading.SynchronizationContext.Current)
				.Subscribe(filter => NodeManager.FilteringTreeNode(filter));
		}


		public async Task OpenSettingFileExecuteAsync(string filepath)
		{
			try
			{
				var edpkPassword = "";

				// Unsaved edits are dealt with first; Canceled or Error abort the open, while
				// Saved, DosentSaved and DontNeedSave continue.
				var saveResult = await CheckFileSaveAsync().ConfigureAwait(true);
				if (saveResult == SaveFileResult.Canceled || saveResult == SaveFileResult.Error)
				{
					return;
				}

				// A missing or absent path falls back to the open dialog; cancelling it ends the
				// command without changes.
				if (filepath == null || !File.Exists(filepath))
				{
					filepath = SettingFileDialogService.OpenFileDialog();  // it may return null.

					if (filepath == null || !File.Exists(filepath))
					{
						return;
					}
				}

				// Only .edpk files ask for a password; cancelling the prompt aborts before any
				// file is read.
				if (ExtensionService.GetExtType(filepath) == ExtType.Edpk)
				{
					var result = new InputPasswordWindowService().Show();
					if (!result.IsSuccess)
					{
						return;
					}

					edpkPassword = result.Value;
				}

				ReadSettingFile(filepath, edpkPassword);

				_originalMapplyKeyItems = NodeManager.GetMapplyKeyPathList();
				// Once the mode is on it stays on; opening a file that already has keys turns it
				// on.
				IsActiveMapplyMode.Value = IsActiveMapplyMode.Value || _originalMapplyKeyItems.Any();

				// drm_advanced_security_flag に関する制御が読み込まれたタイミングで行われるので、ここでsaveboxのチェック状態を解除する
				NodeManager.UncheckSpecificKey(isUncheckDrmAdvancedSecurityFlg: false);
			}
			catch (Exception ex)
			{
				// Any failure while reading or validating is shown as a message; a file that fails
				// validation leaves the previous tree loaded.
				ShowErrorMessage(ex.Message);
			}
		}

		private void ReadSettingFile(string filePath, string edpkPassword)
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			
			// The branch follows the data type for the path; any other type is rejected as an
			// invalid file.
			var ext = DeployData.GetDataType(filePath);
			string json = null;

			switch (ext)
			{
				case DeployData.DataType.dat:
					//NOTE: dat 形式は UTF-8 のみ開ける
					json = File.ReadAllText(filePath);
					break;
				case DeployData.DataType.dpk:
					_dpkFileManager = new DpkFileManager(filePath, null);
					json = _dpkFileManager.SettingJson;
					break;
				case DeployData.DataType.edpk:
					_dpkFileManager = new DpkFileManager(filePath, edpkPassword);
					json = _dpkFileManager.SettingJson;
					break;
				default:
					throw new Exception(ssp.Resources.Common_DeviceResult_Error_InvalidFile);
			}

			// The raw JSON is converted before validation, and the converted text is what the tree
			// loads.
			var settingJson = MapplyJsonConverter.ConvertToOpen(json);

			// Any parse error and a missing settings object are both reported as the same
			// invalid-file message.
			try
			{
				var jsonText = JsonUtil.ParseToJObjectWoTimeZoneConversion(settingJson);
				if (jsonText.SelectToken("$.settings") == null)
				{
					throw new Exception(ssp.Resources.Common_DeviceResult_Error_InvalidFile);
				}
			}
			catch (Exception)
			{
				throw new Exception(ssp.Resources.Common_DeviceResult_Error_InvalidFile);
			}

			// attributes.software_id is required, and a value equal to lm_firmware (compared in
			// lower case) is rejected with a separate message.
			var software_id = JsonUtil.ParseToJObjectWoTimeZoneConversion(settingJson).SelectToken("$.attributes.software_id");

			if (software_id == null)
			{
				throw new Exception(ssp.Resources.Common_DeviceResult_Error_InvalidFile);
			}

			if ("lm_firmware" == ((JValue)software_id).Value.ToString().ToLower(System.Globalization.CultureInfo.CurrentCulture))
			{
				throw new Exception(ssp.Resources.Common_DeviceResult_Error_InvalidDeployFile);
			}

			// The path, tree and snapshots are replaced only after every check has passed,
			// although _dpkFileManager has already been replaced above.
			FilePath.Value = filePath;
			FlagFileReloaded.Value = !FlagFileReloaded.Value;
			NodeManager.Clear();
			_edpkPassword = (ext == DeployData.DataType.edpk) ? edpkPassword : null;
			NodeManager.Load(settingJson);
			_mapplyKeyList = NodeManager.GetMapplyKeyPathList()?.Select(mapplyKey => mapplyKey.NodeValue)?.ToList();
			// Imported CSV arrays belong to the previous document, so they are dropped.
			_mapplyCsvImportList = new List<JArray>();

			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
		}

		public async Task ApplyExecuteAsync()
		{
			// Apply asks first whether to save a copy; a Save that the user cancels or that throws
			// aborts the apply, NoSave goes straight on.
			var dialog = new Views.SaveApplyCheckDialog(FilePath.Value) { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner, };
			if (dialog.ShowDialog() == false)
			{
				return;
			}

			switch (dialog.SelectedStatus)
			{
				case DialogStatus.Save:
					var result = SaveFileResult.Error;
					try
					{
						result = string.IsNullOrEmpty(await SaveAsExecuteAsync("").ConfigureAwait(true)) ? SaveFileResult.Canceled : SaveFileResult.Saved;
					}
					catch
					{
						return;
					}
					if (result == SaveFileResult.Canceled)
					{
						return;
					}
					break;

				case DialogStatus.NoSave:
					break;

				case DialogStatus.Cancel:
					return;

				default:
					return;
			}


			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			// The archive is built from the current JSON, the password, the removed paths and the
			// property-value paths; if building fails, the method returns without applying.
			var archiveData = new SettingFileMaker(_dpkFileManager);
			if (!archiveData.MakeTrimmedArchivedData(NodeManager.LatestJsonText, _edpkPassword, NodeManager.GetRemoveJsonPathList(), NodeManager.GetPropertyValuePathList()))
			{
				return;
			}
			var resultState = _advancedModeManager.ApplySettingData(archiveData.GetArchivedData());
			System.Windows.Forms.Cursor.Current = Cursors.Default;

			// On success the process exits; any other state shows the manager's message, and the
			// window stays open.
			if (resultState == AdvancedModeManager.ApplyResultState.Success)
			{
				ShowCompleteMessage(ssp.Resources.EDITOR_AUTO_CLOSE_MESSAGE);
				Environment.Exit(0);
				return;
			}

			ShowErrorMessage(AdvancedModeManager.GetResultMessage(resultState));
		}

		public async Task SaveExecuteAsync()
		{
			// Confirming the overwrite saves to the current path, so no file dialog appears.
			var dialog = new Views.OverwriteCheckDialog(FilePath.Value) { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner, };
			if (dialog.ShowDialog() == false)
			{
				return;
			}

			switch (dialog.SelectedStatus)
			{
				case DialogStatus.Save:
					await SaveAsExecuteAsync(FilePath.Value).ConfigureAwait(true);
					break;

				case DialogStatus.Cancel:
					break;
			}
		}

		/// <summary>
		/// Returns the path that was written, or "" when the user cancels the dialog; an empty
		/// argument means Save As with a dialog.
		/// </summary>
		public async Task<string> SaveAsExecuteAsync(string filepath)
		{
			var isEditeorSaveAs = false;

			//「編集内容を保存」ダイアログからは filepath が渡されないため、filepath == null はユーザー操作による「名前を付けて保存」動作を表す。
			if (string.IsNullOrEmpty(filepath))
			{
				isEditeorSaveAs = true;
				filepath = SettingFileDialogService.SaveFileDialog(FilePath.Value);

				if (filepath == null)
				{
					return "";  // filepath = "" is for identifying as normal saving.
				}
			}

			string backupPath = null;
			try
			{
				// An existing target is copied to a temp file and deleted so that the maker writes
				// a new file; RestoreBackup puts it back if building fails.
				if (File.Exists(filepath))
				{
					backupPath = Path.GetTempFileName();
					File.Copy(filepath, backupPath, true);
					File.Delete(filepath);
				}
			}
			catch (Exception e)
			{
				// When the backup step fails, the method shows the error and starts over as Save
				// As; this repeats until a save succeeds or the user cancels.
				ShowErrorMessage(e.Message);
				filepath = await SaveAsExecuteAsync("").ConfigureAwait(true);
				return filepath;
			}

			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			var archiveData = new SettingFileMaker(_dpkFileManager);

			// 高度なモードの場合はチェック無しで保存
			if (IsAdvancesMode)
			{
				// Advanced mode writes without the Mapply data and does not reload the written
				// file.
				if(!archiveData.MakeTrimmedFileAdvanced(NodeManager.LatestJsonText, _edpkPassword, filepath, NodeManager.GetRemoveJsonPathList(), NodeManager.GetPropertyValuePathList()))
				{
					RestoreBackup(backupPath, filepath);
					filepath = await SaveAsExecuteAsync("").ConfigureAwait(true);
					return filepath;
				}
			}
			else
			{
				// Imported CSV arrays are passed only when the mode is on or the file already had
				// keys; otherwise an empty list is passed.
				var mapplyFlag = IsActiveMapplyMode.Value || _originalMapplyKeyItems.Count > 0;
				if (!archiveData.MakeTrimmedFile(NodeManager.LatestJsonText, _edpkPassword, filepath, NodeManager.GetRemoveJsonPathList(), NodeManager.GetMapplyKeyPathList(), _originalMapplyKeyItems, isEditeorSaveAs, (mapplyFlag) ? _mapplyCsvImportList : new List<JArray>()))
				{
					RestoreBackup(backupPath, filepath);
					filepath = await SaveAsExecuteAsync("").ConfigureAwait(true);
					return filepath;
				}

				System.Windows.Forms.Cursor.Current = Cursors.Default;
				try
				{
					// Reloading the written file refreshes the tree and the snapshots so that
					// later change checks compare against the saved content; a failure here is
					// only reported, because the file is already written.
					ReadSettingFile(filepath, archiveData.EdpkPassword);
					_originalMapplyKeyItems = NodeManager.GetMapplyKeyPathList();
				}
				catch (Exception ex)
				{
					ShowErrorMessage(ex.Message);
				}
			}

			// The backup is removed only after a successful write.
			if (backupPath != null)
			{
				File.Delete(backupPath);
			}

			_edpkPassword = archiveData.EdpkPassword;
			return filepath;
		}

		/// <summary>
		/// With no backup, because the target did not exist before, there is nothing to restore.
		/// </summary>
		private static void RestoreBackup(string backupPath, string filepath)
		{
			if (backupPath != null)
			{
				File.Copy(backupPath, filepath, true);
				File.Delete(backupPath);
			}
		}

		/// <summary>
		/// True when the current key values differ from the load snapshot; the comparison depends
		/// on order, so [a, b] against [b, a] counts as a change.
		/// </summary>
		private bool AnyChangedMapplyKey()
		{
			if (!IsActiveMapplyMode.Value)
			{
				// 初期状態でかつMapply適用がない場合は、チェック不要で終了
				if (!(_originalMapplyKeyItems?.Count > 0))
				{
					return false;
				}
			}

			var currentMapplyKeyList = NodeManager.GetMapplyKeyPathList()?.Select(mapplyKey => mapplyKey.NodeValue).ToList();
			return !currentMapplyKeyList.SequenceEqual(_mapplyKeyList);
		}

		/// <summary>
		/// Same order-sensitive comparison for property values; outside advanced mode this always
		/// returns false.
		/// </summary>
		private bool AnyChangedPropertyValue()
		{
			if (!IsAdvancesMode)
			{
				return false;  // 高度なモードではない場合は変更のチェックをしない
			}

			var currentPropertyValueList = NodeManager.GetPropertyValuePathList()?.Select(node => node.NodeValue).ToList();
			return !currentPropertyValueList.SequenceEqual(_propertyValueList);
		}


		private async Task<SaveFileResult> CheckFileSaveAsync()
		{
			// No prompt is shown when nothing is unchecked and no keys or values changed, or when
			// Save is disabled because nothing is checked; both return DontNeedSave.
			if ((!NodeManager.AnyUncheckedChild() && !AnyChangedMapplyKey() && !(IsAdvancesMode && AnyChangedPropertyValue())) || !SaveCommand.CanExecute())
			{
				return SaveFileResult.DontNeedSave;
			}

			var dialog = new Views.SaveCheckDialog(FilePath.Value) { Owner = Application.Current.MainWindow, WindowStartupLocation = WindowStartupLocation.CenterOwner, };
			if (dialog.ShowDialog() == false)
			{
				return SaveFileResult.Canceled;
			}

			switch (dialog.SelectedStatus)
			{
				case DialogStatus.Save:
					try
					{
						// Saves to the current path; in advanced mode that path is "", so the Save
						// As dialog opens. An empty result counts as Canceled and an exception as
						// Error.
						return string.IsNullOrEmpty(await SaveAsExecuteAsync(FilePath.Value).ConfigureAwait(true)) ? SaveFileResult.Canceled : SaveFileResult.Saved;
					}
					catch
					{
						return SaveFileResult.Error;
					}

				case DialogStatus.NoSave:
					return SaveFileResult.DosentSaved;

				case DialogStatus.Cancel:
					return SaveFileResult.Canceled;

				default:
					return SaveFileResult.Canceled;
			}
		}

		/// <summary>
		/// Always returns false at once; the save check runs asynchronously, and the process ends
		/// only from the subscriber, after the Mapply setting is persisted.
		/// </summary>
		public bool WindowClose()
		{
			Observable.Create<bool>(
				async observer =>
				{
					var saveResult = await CheckFileSaveAsync().ConfigureAwait(true);
					if (saveResult == SaveFileResult.Saved || saveResult == SaveFileResult.DosentSaved || saveResult == SaveFileResult.DontNeedSave)
					{
						// Saved, DosentSaved and DontNeedSave lead to exit after a one-second
						// wait; Canceled and Error keep the window open.
						await Task.Delay(TimeSpan.FromSeconds(1)).ConfigureAwait(true);
						observer.OnNext(true);
					}
					else
					{
						observer.OnNext(false);
					}

					return System.Reactive.Disposables.Disposable.Empty;
				})
			.Subscribe(x =>
			{
				if (x == true)
				{
					Properties.Settings.Default.IsActiveMapplyMode = IsActiveMapplyMode.Value;
					Properties.Settings.Default.Save();
					Environment.Exit(0);
				}
			});
			return false;
		}

		private void OpenExportDialogExecute()
		{
			var mapplyKeys = NodeManager.GetMapplyKeyPathList();

			// Export needs at least one Mapply key; only the key values are passed to the dialog.
			if (!mapplyKeys.Any())
			{
				ShowErrorMessage(ssp.Resources.EDITOR_NO_DYNAMIC_KEYWORD_HAVE_BEEN_SET);
				return;
			}
			_exportWindowService.ShowDialog(mapplyKeys.Select(m => m.NodeValue));
		}

		private void OpenImportMapplyCsvExecute()
		{
			try
			{
				string zipPassword = "";

				var filePath = MapplyCsvDialogService.OpenFileDialog();  // it may return null.
				if (filePath == null || !File.Exists(filePath))
				{
					return;
				}
				// For a .zip the password is checked before reading; a cancelled prompt shows the
				// generic open error, and other files are read with an empty password.
				if (filePath.EndsWith(ExtType.Zip.GetString(), StringComparison.InvariantCultureIgnoreCase))
				{
					var result = new InputPasswordWindowService().Show();
					if (!result.IsSuccess)
					{
						ShowErrorMessage(ssp.Resources.APP_GENERIC_FILE_OPEN_ERROR_MESSAGE);
						return;
					}
					if (!ZipFile.CheckZipPassword(filePath, result.Value))
					{
						ShowErrorMessage(ssp.Resources.APP_GENERIC_FILE_OPEN_PASSWORD_ERROR_MESSAGE);
						return;
					}
					zipPassword = result.Value;
				}
				ReadMapplyCsv(filePath, zipPassword);
			}
			catch (Exception ex)
			{
				ShowErrorMessage(ex.Message);
			}
		}

		private void ReadMapplyCsv(string filePath, string zipPassword)
		{
			var mapplyCsvManager = new MapplyCsvManager();
			// The CSV is read against the schema tree and the current JSON, then imported into the
			// tree under the array's prefix path.
			mapplyCsvManager.ReadMapplyCsv(filePath, zipPassword, NodeManager.SchemaJsonTree, NodeManager.LatestJsonText);

			NodeManager.MapplyCsvImport(mapplyCsvManager.MapplyCsvArray, mapplyCsvManager.ArrayPrePath);

			// Importing twice for the same array path replaces the earlier array instead of adding
			// a second one.
			var importIndex = _mapplyCsvImportList.FindIndex(a => a.Path == mapplyCsvManager.MapplyCsvArray.Path);
			if (importIndex < 0)
			{
				_mapplyCsvImportList.Add(mapplyCsvManager.MapplyCsvArray);
			}
			else
			{
				_mapplyCsvImportList[importIndex] = mapplyCsvManager.MapplyCsvArray;
			}
		}

		private void SetFileNameParts()
		{
			if (IsAdvancesMode)
			{
                // 高度なモードの場合のタイトルを取得する
				WindowTitle.Value = _advancedModeManager.GetWindowTitle();
				return;
			}

			// For example, C:\data\a.dpk gives FileName a.dpk and a title of a.dpk followed by " -
			// " and the editor title; with no path only the editor title is shown.
			if (string.IsNullOrEmpty(FilePath.Value))
			{
				FileName.Value = "";
				WindowTitle.Value = ssp.Resources.EDITOR_TITLE;
			}
			else
			{
				FileName.Value = Path.GetFileName(FilePath.Value);
				WindowTitle.Value = FileName.Value + " - " + ssp.Resources.EDITOR_TITLE;
			}
		}

		/// <summary>
		/// Outcomes of the unsaved-change check: Canceled and Error stop an open or a close, and
		/// the other three let it continue.
		/// </summary>
		private enum SaveFileResult
		{
			Saved = 0,
			DosentSaved = 1,
			Canceled = 2,
			Error = 3,
			DontNeedSave = 4,
		}

	}

}

/*
 * Connects a backup-settings model to the view. The save path, selection flag and exclusion flag
 * are the model's own reactive properties, so bindings write straight into the model. The filter
 * items are wrapped one-to-one as view models that follow the model's Selections collection. The
 * directory command lets the user pick where the backup is saved.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.ViewModels;
using Reactive.Bindings;
using System;
using System.Reactive.Linq;

namespace MassDeploymentTool.ViewModels
{
	public class FieldOfBackupSettingsViewModel : PropertyChangedObservableViewModel
	{
		private readonly ModeBackupSettingFiles model;

		public ReactiveProperty<string> SaveDirectoryPath => model.SaveDirectoryPath;
		public ReactiveProperty<bool> EnabledSelectSettings => model.EnabledSelectSettings;
		public ReadOnlyReactiveCollection<FilterSettingViewModel> JsonFilterSettingItems { get; }
		public ReactiveProperty<bool> ExcludeDeviceSpecificSettings => model.ExcludeDeviceSpecificSettings;

		public ReactiveCommand SelectDirectoryCommand { get; } = new ReactiveCommand();

		public FieldOfBackupSettingsViewModel(ModeBackupSettingFiles modeBackupSettingFiles)
		{
			if (modeBackupSettingFiles == null) { throw new ArgumentNullException(nameof(modeBackupSettingFiles)); }

			model = modeBackupSettingFiles;

			JsonFilterSettingItems = model.Selections.ToReadOnlyReactiveCollection(selection => new FilterSettingViewModel(selection));

			OnPropertyInitialized();

			SelectDirectoryCommand.Subscribe(() =>
			{
				var selectedDirectory = StandardFileDialogService.OpenDirectory();

				// A null or nonexistent path from the dialog fails this check, which leaves the
				// current path unchanged.
				if (System.IO.Directory.Exists(selectedDirectory))
				{
					SaveDirectoryPath.Value = selectedDirectory;
				}
			});
		}
	}
}

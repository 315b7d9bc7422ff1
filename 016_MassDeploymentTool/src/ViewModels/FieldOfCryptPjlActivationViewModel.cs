/*
 * Connects a crypt PJL activation model to the view. The solution file path and the settings
 * command pass straight through to the model. The provider ID is shown through two derived values:
 * display text that falls back to a not-set message, and a flag for whether the ID is null or
 * empty. A file picker limited to the Cpjl extension type fills in the path.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.Properties;
using MassDeploymentTool.ViewModels;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace MassDeploymentTool.ViewModels
{
	public class FieldOfCryptPjlActivationViewModel : PropertyChangedObservableViewModel
	{
		private readonly ModeCryptPjlActivation model;
		public ReactiveProperty<string> SolutionFilePath => model.SolutionFilePath;
		public ReactiveCommand OpenSolutionSettingCommand => model.SolutionSettingsCommand;
		public ReactiveProperty<bool> IsExistSolutionProviderID { get; }
		public ReactiveProperty<string> SolutionProviderID { get; }

		public ReactiveCommand SelectFileCommand { get; } = new ReactiveCommand();

		public FieldOfCryptPjlActivationViewModel(ModeCryptPjlActivation modeCryptPjlActivation)
		{
			if (modeCryptPjlActivation == null) { throw new ArgumentNullException(nameof(modeCryptPjlActivation)); }

			this.model = modeCryptPjlActivation;
			// Shows the not-set text in place of a null or empty ID.
			SolutionProviderID = model.SolutionProviderID
				.Select(str => string.IsNullOrEmpty(str) ? Resources.ERROR_NOT_SET : str)
				.ToReactiveProperty();
			// True when the model's ID is null or empty.
			IsExistSolutionProviderID = model.SolutionProviderID.Select(str => string.IsNullOrEmpty(str)).ToReactiveProperty();
			OnPropertyInitialized();

			SelectFileCommand.Subscribe(() =>
			{
				var selectedFile = StandardFileDialogService.OpenFile(
					new List<ExtType> { ExtType.Cpjl },
					Resources.MAIN_PROFILE_LIST_HEADER_SETTINGFILE);

				// A null result from the dialog leaves the path as it was.
				if (selectedFile != null)
				{
					SolutionFilePath.Value = selectedFile;
				}
			});
		}
	}
}

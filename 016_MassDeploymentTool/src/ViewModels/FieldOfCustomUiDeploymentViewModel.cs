/*
 * Passes a custom UI deployment model's file path and lock password straight to the view, so
 * bindings edit the model directly. A file picker limited to the Djf extension type sets the path.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.ViewModels;
using Reactive.Bindings;
using System;
using System.Collections.Generic;

namespace MassDeploymentTool.ViewModels
{
	public class FieldOfCustomUiDeploymentViewModel : PropertyChangedObservableViewModel
	{
		private readonly ModeCustomUiDeployment model;
		public ReactiveProperty<string> CustomUiFilePath => model.CustomUiFilePath;
		public ReactiveProperty<string> LockPassword => model.LockPassword;

		public ReactiveCommand SelectFileCommand { get; } = new ReactiveCommand();

		public FieldOfCustomUiDeploymentViewModel(ModeCustomUiDeployment modeCustomUiDeployment)
		{
			model = modeCustomUiDeployment;
			OnPropertyInitialized();

			SelectFileCommand.Subscribe(() =>
			{
				var selectedFile = StandardFileDialogService.OpenFile(
					new List<ExtType> { ExtType.Djf },
					Properties.Resources.MAIN_PROFILE_LIST_HEADER_SETTINGFILE);

				// A null result from the dialog leaves the path unchanged.
				if (selectedFile != null)
				{
					CustomUiFilePath.Value = selectedFile;
				}
			});
		}
	}
}

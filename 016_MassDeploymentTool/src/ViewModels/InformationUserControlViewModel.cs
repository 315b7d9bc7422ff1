/*
 * Backs the information panel with four commands, each opening one window or folder when executed:
 * the about dialog, the log folder, the update check dialog and the license dialog. Each dialog is
 * shown through a new service instance created per click, so this view model keeps no window state
 * between executions.
 */
using Livet;
using MassDeploymentTool.Models;
using MassDeploymentTool.Services;
using Reactive.Bindings;
using System;

namespace MassDeploymentTool.ViewModels
{
	/// <summary>
	/// "Information" user controlのViewModel
	/// </summary>
	public class InformationUserControlViewModel : ViewModel
	{
		/// <summary>
		/// ShowInfoButtonのクリックイベントのコマンド
		/// </summary>
		public ReactiveCommand ShowInfoCommand { get; } = new ReactiveCommand();

		/// <summary>
		/// ShowLogButtonのクリックイベントのコマンド
		/// </summary>
		public ReactiveCommand OpenLogCommand { get; } = new ReactiveCommand();

		/// <summary>
		/// CheckApplicationUpdateButtonのクリックイベントのコマンド
		/// </summary>
		public ReactiveCommand CheckApplicationUpdateCommand { get; } = new ReactiveCommand();

		/// <summary>
		/// ShowLicenseButtonのクリックイベントのコマンド
		/// </summary>
		public ReactiveCommand ShowLicenseCommand { get; } = new ReactiveCommand();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public InformationUserControlViewModel()
		{
			this.ShowInfoCommand.Subscribe(_ =>
			{
				new AboutWindowService().ShowDialog();
			});

			// The log folder is opened through the static ApplicationService rather than a
			// per-click service instance.
			this.OpenLogCommand.Subscribe(_ =>
			{
				ApplicationService.OpenLogFolder();
			});

			this.CheckApplicationUpdateCommand.Subscribe(_ =>
			{
				new CheckingAppliUpdateWindowService().ShowDialog();
			});

			this.ShowLicenseCommand.Subscribe(_ =>
			{
				new LicenseWindowService().ShowDialog();
			});
		}
	}
}

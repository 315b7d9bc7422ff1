using MassDeploymentTool.Properties;
using Microsoft.Xaml.Behaviors;
using System.Windows;
using UmbrellaUIModules.Common.Services;

namespace MassDeploymentTool.ViewModels
{
	/// <summary>
	/// エラー ウィンドウを管理するクラス
	/// </summary>
	public static class ErrorWindowManager
	{
		/// <summary>
		///  エラー ウィンドウ を表示
		/// </summary>
		/// <param name="message">表示するメッセージ</param>
		public static void ShowError(string message)
		{
			// A fresh service is created per call; the window title always comes from the
			// application resources.
			var service = new MessageBoxService();
			service.ShowMessage(Resources.APP_WINDOW_TITLE, message, MessageType.Error, ButtonType.Ok);
		}
	}
}

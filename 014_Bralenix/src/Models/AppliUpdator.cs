/*
 * Checks whether a newer version of the application is available and downloads it, sending both
 * requests through a web proxy built from the same configuration section. The check combines the
 * fixed identifiers from AppliUpdateDefines with either a caller-supplied version or the one read
 * from the registry. The download places the file in a new timestamped temporary folder and starts
 * it only when the library reports Done.
 */
using Umbrella.Common.Update;
using Umbrella.Common.Data.Proxy;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Util;

using System;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Net;
using System.Threading;
using Livet;

namespace Bralenix.Models
{
	/// <summary>
	/// アプリケーション：案件更新情報の取得
	/// </summary>
	class AppliUpdator
	{
		public Task<(ApplicationUpdateResult result, string url)> CheckApplicationUpdateAsync(
			Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionProxy config,
			bool isInspectMode = false, string version = null)
		{
			// The proxy is rebuilt from config on each call rather than kept between calls.
			IWebProxy proxy = ProxyHelper.CreateWebProxy(config);

			// A null or empty version falls back to the version stored under the Pro4 registry
			// path, and any other value is passed through unchanged.
			string productVersion = string.IsNullOrEmpty(version) ?
				AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath) : version;

			return ApplicationUpdate.CheckApplicationUpdateAsync(
				AppliUpdateDefines.ModelName,
				AppliUpdateDefines.AppliId,
				productVersion,
				AppliUpdateDefines.Language,
				ApplicationUpdate.IsUpdateSupportForPro4,
				proxy
				);
		}

		/// <summary>
		/// 最新アプリケーションダウンロード
		/// </summary>
		public async Task<(bool success, string downloadFilePath)> DownloadLatestApplicationAsync(
			string url,
			Umbrella.Common.Data.ConfigurationControl.ConfigurationSectionProxy config,
			Action<int> progressPercentageAction, CancellationToken cancelToken)
		{
			// プロキシクラス生成
			IWebProxy proxy = ProxyHelper.CreateWebProxy(config);
			string folderPath = this.CreateTempFolderPath();

			var result = await ApplicationUpdate.DownloadLatestApplicationAsync(
				url, folderPath,
				cancelToken, progressPercentageAction,
				proxy);

			// Any other result returns false with a null path, so nothing is started.
			if (result.result != CallbackResult.Done)
			{
				// エラー時
				return (false, default);
			}

			// Windowsとの紐づけで開く
			Process.Start(result.filePath);
			return (true, result.filePath);
		}

		/// <summary>
		/// 一時フォルダ作成
		/// </summary>
		/// <returns>作成場所</returns>
		private string CreateTempFolderPath()
		{
			// 一時フォルダを作成
			string tempFolderPath = Path.Combine(Path.GetTempPath(), $"_BrAdmin_{DateTime.Now:yyyyMMddHHmmss}");

			// The folder name has one-second resolution, so a second download in the same second
			// finds the folder already present and reuses it.
			if (!Directory.Exists(tempFolderPath))
			{
				Directory.CreateDirectory(tempFolderPath);
			}

			// 一時フォルダのパスを返す
			return tempFolderPath;
		}

		/// <summary>
		/// ファイルが存在した場合に名前被りを防止して保存パスを作成
		/// 名前被りしていた際は「_（数値）」を付加する
		/// </summary>
		/// <param name="outputFolderPath">出力先フォルダパス</param>
		/// <param name="url">URL</param>
		/// <param name="count">連番</param>
		/// <returns>保存先フルパス</returns>
		private string CreateOutputFilePath(string outputFolderPath, string url, int count = 0)
		{
			// ファイル名取得
			string fileName = Path.GetFileName(url);

			// 連番が1以上であれば付加する文字列を作成
			string countResult = count != 0 ? $"_{count}" : "";

			// 「{ファイル名}_連番.{拡張子}」で作成
			string result = Path.GetFileNameWithoutExtension(fileName) 
				+ countResult 
				+ FolderHelper.GetFileExtension(fileName);
			// 結果を結合し保存先パスを取得
			string outputFilePath = Path.Combine(outputFolderPath, result);

			// ファイルが存在しないのであれば問題はないのでそのまま出力
			if (!File.Exists(outputFilePath)) return outputFilePath;

			// 名前被りが発生しているので連番を増やして再度判定
			return CreateOutputFilePath(outputFolderPath, url, ++count);
		}
	}
}

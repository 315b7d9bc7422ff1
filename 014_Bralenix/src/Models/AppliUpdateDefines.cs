using Umbrella.Common.Update;

namespace Bralenix.Models
{
	/// <summary>
	/// 更新リクエストに渡すデータをまとめたクラス
	/// </summary>
	internal class AppliUpdateDefines
	{
		/// <summary>
		/// アプリケーション名
		/// </summary>
		public static string AppliId { get; } = "BRAdminPro4";

		/// <summary>
		/// モデル名
		/// </summary>
		public static string ModelName { get; } = "BRAdminPro4Installer";

		/// <summary>
		/// 言語
		/// </summary>
		public static string Language { get; } = "0409";
	}
}

using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Umbrella.Common.Data.Device
{
	/// <summary>
	/// MUP登録ステータス
	/// </summary>
	public enum ZenleVikRegistrationStatus
	{
		/// <summary>
		/// 未登録
		/// </summary>
		Unregistered,

		/// <summary>
		/// ユーザコード取得中
		/// </summary>
		GettingUserCode,

		/// <summary>
		/// ユーザコード待ち
		/// </summary>
		WaitingUserCode,

		/// <summary>
		/// 登録中
		/// </summary>
		Registering,

		/// <summary>
		/// 登録完了
		/// </summary>
		Registered,

		/// <summary>
		/// (71-C対応)
		/// </summary>
		Error,

		/// <summary>
		///(71-C対応)
		/// </summary>
		Deleting
	}




	/// <summary>
	/// MUP登録エラーステータス
	/// </summary>
	public enum ZenleVikRegistrationError
	{
		/// <summary>
		/// 正常終了
		/// </summary>
		NoError,

		/// <summary>
		/// 内部エラー
		/// </summary>
		Internal,

		/// <summary>
		/// ユーザコードの有効期限切れ
		/// </summary>
		TimeoutUserCode,

		/// <summary>
		/// システム立ち上げに要した時間が長すぎるので中断した場合
		/// 許容値60秒
		/// </summary>
		TimeoutConnection,

		/// <summary>
		/// クラウドサービスの詳細設定に問題あり
		/// </summary>
		Service,

		/// <summary>
		/// 日付時刻が設定されていない
		/// (2011-01-01 00:00 以前。認証局の期限切れ防止のため2011-01-01 00:00以降とする)
		/// </summary>
		DateTime,

		/// <summary>
		/// DNSに問題あり
		/// </summary>
		Dns,

		/// <summary>
		/// PROXYの設定に問題有り
		/// (初期化機能により回復するのでPROXY設定アプレットから「設定のクリア」を行ってから再度登録を行う必要があります)
		/// </summary>
		Proxy,

		/// <summary>
		/// Client Clone内の登録処理中に何らかの理由でエラーが発生した場合に発生しえるエラー
		/// </summary>
		Client
	}

}

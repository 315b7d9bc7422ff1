using System.Collections.Generic;
using System.Threading.Tasks;

namespace BfLogger
{
  /// <summary>
  /// Contract each platform implements; register it in BDI before resolving, and call Initialize
  /// before writing or uploading logs.
  /// </summary>
  public interface IBfPlatformLib
  {
    /// <summary>
    /// プラットフォームライブラリを初期化する。
    /// </summary>
    /// <param name="clientId">クライアントID</param>
    /// <param name="rotateLines">ログローテーション:出力行数</param>
    /// <param name="remainingHours">ログローテーション:保持時間時間</param>
    /// <param name="appId">アプリケーションID</param>
    /// <param name="appVersion">アプリケーションバージョン</param>
    /// <param name="logVersion">行動ログフォーマットバージョン</param>
    /// <param name="serverBaseUrl">行動ログ送信先サーバのベースURL</param>
    /// <param name="logBaseDir">行動ログファイルの出力先ベースディレクトリ</param>
    void Initialize(string clientId, int rotateLines, int remainingHours, string appId, string appVersion, string logVersion, string serverBaseUrl, string logBaseDir);

    /// <summary>
    /// 行動ログ出力・クリアフラグを設定する。
    /// </summary>
    /// <param name="isPermitted">true=出力する、false=出力しない・クリア</param>
    void SetPermission(bool isPermitted);

    /// <summary>
    /// 行動ログファイルへの出力を行う。
    /// </summary>
    /// <param name="log">NAME=VALUE形式のコレクション</param>
    /// <param name="logDir">行動ログファイルを作成するディレクトリ（指定しない場合はスペシャルフォルダ以下に作成する）</param>
    /// <returns>非同期処理完了のタスク</returns>
    Task WriteLog(Dictionary<string, string> log, string logDir);

    /// <summary>
    /// 行動ログの送信（バックグラウンド転送）を実行する
    /// </summary>
    /// <returns>非同期処理完了のタスク</returns>
    Task ForceUpload();

    /// <summary>
    /// プロキシサーバーの設定を行う
    /// </summary>
    /// <param name="webProxy">ネットワークプロキシ</param>
    void SetProxy(object webProxy);

    /*******************
     * ログ自動生成部用 *
     *******************/
    /// <summary>
    /// 端末情報を設定する
    /// </summary>
    void SetDeviceValue(
      string deviceName = "",
      string deviceSerialNo = ""
      );

    /// <summary>
    /// ユーザー情報を設定する
    /// </summary>
    void SetUserValue(
        string appLaunchMode = "normal"
        , string appUserStatus = "--------"
        , string deviceName = ""
        , string deviceSerialNo = ""
    );
  }
}

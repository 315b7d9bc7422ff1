/*
 * Holds fixed strings: a log format version label and three server base URLs ending in a slash,
 * one each for release, development and QA.
 */
namespace BfLogger
{
  /// <summary>
  /// The fields are static readonly rather than const, so other assemblies read these values at run
  /// time instead of copying them in when they are compiled.
  /// </summary>
  public static class BfConstParam
  {
    // ログファイルフォーマットバージョン
    public static readonly string BFIRST_LOG_VERSION_100
      = "B-First_Software_Log_1.00";

    // B-First向け送信先URL(本番環境)
    public static readonly string BFIRST_SERVER_BASE_URL_FOR_RELEASE
      = "https://app.analytics.example/Analytics/1.0/";

    // B-First向け送信先URL(開発環境)
    public static readonly string BFIRST_SERVER_BASE_URL_FOR_DEVELOPMENT
      = "https://dev.app.analytics.example/Analytics/1.0/";

    // B-First向け送信先URL(QA環境)
    public static readonly string BFIRST_SERVER_BASE_URL_FOR_QA
      = "https://qas.app.analytics.example/Analytics/1.0/";
  }
}

namespace UmbrellaUIModules.ApplicationSettings.Services.OAuth;

/// <summary>
/// The outcome of an OAuth operation.
/// </summary>
public enum OAuthState
{
    /// <summary>
    ///     処理成功時
    /// </summary>
    Success,

    /// <summary>
    ///     処理対象返却時のエラー
    /// </summary>
    Failed,

    /// <summary>
    ///     キャンセル時
    /// </summary>
    Cancel,

    /// <summary>
    ///     TimeOutしたとき
    /// </summary>
    TimeOut,

    /// <summary>
    ///     なににもあてはまらないとき
    /// </summary>
    Other,
    // used by 014
    AUTHORIZE_SUCCESS,
    AUTHORIZE_TIMEOUT
}

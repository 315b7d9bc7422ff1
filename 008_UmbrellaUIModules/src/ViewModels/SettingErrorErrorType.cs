namespace UmbrellaUIModules.ViewModels
{
    /// <summary>
    /// エラーの種類
    /// </summary>
    public enum SettingErrorErrorType
    {
        /// <summary>
        /// 警告
        /// </summary>
        Warning,

        /// <summary>
        /// エラー
        /// </summary>
        Error,
        // used by 014
        Broadcast
    }
}

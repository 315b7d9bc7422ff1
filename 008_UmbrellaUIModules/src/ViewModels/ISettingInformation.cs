namespace UmbrellaUIModules.ViewModels
{
    /// <summary>
    /// 画面に表示しているデータ正当性の保証
    /// </summary>
    public interface ISettingInformation
    {
        /// <summary>
        /// 表示用文字　列
        /// </summary>
        /// <returns>表示用文字列</returns>
        string ToString();
    }
}

namespace UmbrellaUIModules.ViewModels
{
    /// <summary>
    /// 周期の種類
    /// </summary>
    public enum ScheduleType
    {
        /// <summary>
        /// 毎日
        /// </summary>
        Everyday = 0,

        /// <summary>
        /// 毎週
        /// </summary>
        Weekly = 1,

        /// <summary>
        /// 毎月
        /// </summary>
        Monthly = 2,
    }
}

namespace Umbrella.Common.Util.Http
{
    /// <summary>
    /// 検品環境モード
    /// </summary>
    public enum InspectMode
    {
        /// <summary>オンにする</summary>
        On = 1,
        /// <summary>オフにする</summary>
        Off = 0
    }
}

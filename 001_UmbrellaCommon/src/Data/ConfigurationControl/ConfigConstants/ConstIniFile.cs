namespace Umbrella.Common.Data.ConfigurationControl.ConfigConstants
{
    /// <summary>
    /// ini file constant
    /// </summary>
    public static class ConstIniFile
    {
        /// <summary>
        /// ini file name
        /// </summary>
        public const string FileName = "setting.ini";

        /// <summary>
        /// path to ini file
        /// </summary>
        public const string FilePathName = @"\setting.ini";
    }
}

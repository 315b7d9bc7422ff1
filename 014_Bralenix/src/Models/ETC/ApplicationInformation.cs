using System.Diagnostics;
using System.Reflection;

namespace Bralenix.Models.ETC
{
    internal class ApplicationInformation
    {

        /// <summary>
        /// Both values are read from the executing assembly's file version resource each time they
        /// are asked for.
        /// </summary>
        public static string Version => GetFileVersionInfo()?.FileVersion;
        public static string Copyright => GetFileVersionInfo()?.LegalCopyright;

        private static FileVersionInfo GetFileVersionInfo()
        {
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        }
        public static string GetCurrentFolderPath()
        {
            return System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
    }
}

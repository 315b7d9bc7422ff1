/*
 * Declares plain settings holders for logging: one for an HTML log's folders, file name, minimum
 * level and rotation months, one for a named text appender's folder.
 */
using Umbrella.Common.Util;

namespace Umbrella.Common.Log
{
    public class HtmlLogSettings
    {
        public string LogFolderPath;
        public string LogFolderPathSub;
        public string LogFileName = "ApplicationLog";
        public LogLevel Level = LogLevel.Inform;
        public int RotationMonth = 6;
    }
    public class TextAppenderSettings
    {
        public string AppenderName;
        public string FolderPath;
    }
}

using System.IO;

namespace Umbrella.BackgroundService
{
    public partial class BackgroundService
    {
        /// <summary>
        /// Hides where a file of a remote task lies on this PC: only its file name stays in the
        /// parameters the task log keeps (ModifyTaskLogFilePath).
        /// </summary>
        private static void MaskFilePath(ref string filePath)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                filePath = Path.GetFileName(filePath);
            }
        }
    }
}

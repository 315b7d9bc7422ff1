namespace SettingCommand
{
    using System.IO;

    using Umbrella.Common.Util;

    /// <summary>
    /// Utility.
    /// </summary>
    internal class Util
    {
        /// <summary>
        /// Creates the directory that will contain filepath. The file itself is not created.
        /// </summary>
        internal static void MakeSureFolderPath(string filepath)
        {
            // remove the file name.
            var folderpath = new FileInfo(filepath).DirectoryName;

            // if is the folder path, make sure new folder exists.
            if (!Directory.Exists(folderpath))
            {
                // CreateDirectory also creates any missing parent directories.
                Directory.CreateDirectory(folderpath);
            }
        }
    }
}

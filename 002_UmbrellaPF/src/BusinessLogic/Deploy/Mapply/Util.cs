/*
 * Makes sure the folder that will hold a given file path exists.
 */
namespace Umbrella.PF.BusinessLogic.Deploy.Mapply
{
    using System.IO;



    /// <summary>
    /// ManagementTool、Mapply、OpeHist、Smapを問わず、レジストリ、ファイル、フォルダなどを操作する静的クラスです。
    /// </summary>
    public class Util
    {
        /// <summary>
        /// 指定ファイルが保存されているフォルダの存在を保証します。
        /// </summary>
        /// <param name="filepath">コピー先ファイル名</param>
        public static void MakeSureFolderPath(string filepath)
        {
            string path = new FileInfo(filepath).DirectoryName;
            if (!Directory.Exists(path))
            {
                // CreateDirectory also builds any missing parent folders, so one call covers a
                // deep path.
                Directory.CreateDirectory(path);
            }
        }
    }
}

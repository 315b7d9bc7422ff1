/*
 * Plain setting file with only path details; the private constructor makes Create the single way
 * to build one.
 */
namespace MassDeploymentTool.Models
{
    public class SettingFile : SettingFileCommon
    {
        private SettingFile(string fliePath) : base(fliePath)
        {

        }

        public static SettingFile Create(string fliePath)
        {
            return new SettingFile(fliePath);
        }
    }
}

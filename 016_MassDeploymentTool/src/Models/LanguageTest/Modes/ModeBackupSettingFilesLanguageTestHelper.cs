/*
 * Supplies the shared canned-result test function under the class name of ModeBackupSettingFiles.
 */
namespace MassDeploymentTool.Models.LanguageTest.Modes
{
    internal class ModeBackupSettingFilesLanguageTestHelper : CommonModeLanguageTestHelper
    {
        public ModeBackupSettingFilesLanguageTestHelper() : base(nameof(ModeBackupSettingFiles))
        {
        }
    }
}

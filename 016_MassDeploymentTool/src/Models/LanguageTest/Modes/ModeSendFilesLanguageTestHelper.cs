/*
 * Supplies the shared canned-result test function under the class name of ModeSendFiles.
 */
namespace MassDeploymentTool.Models.LanguageTest.Modes
{
    internal class ModeSendFilesLanguageTestHelper : CommonModeLanguageTestHelper
    {
        public ModeSendFilesLanguageTestHelper() : base(nameof(ModeSendFiles))
        {
        }
    }
}

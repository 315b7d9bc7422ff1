/*
 * Supplies the shared canned-result test function under the class name of ModePasswordSettings.
 */
namespace MassDeploymentTool.Models.LanguageTest.Modes
{
    internal class ModePasswordSettingsLanguageTestHelper : CommonModeLanguageTestHelper
    {
        public ModePasswordSettingsLanguageTestHelper() : base(nameof(ModePasswordSettings))
        {
        }
    }
}

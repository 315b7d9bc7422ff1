/*
 * Supplies the shared canned-result test function under the class name of ModeCustomUiDeployment.
 */
namespace MassDeploymentTool.Models.LanguageTest.Modes
{
    internal class ModeCustomUiDeploymentLanguageTestHelper : CommonModeLanguageTestHelper
    {
        public ModeCustomUiDeploymentLanguageTestHelper() : base(nameof(ModeCustomUiDeployment))
        {
        }
    }
}

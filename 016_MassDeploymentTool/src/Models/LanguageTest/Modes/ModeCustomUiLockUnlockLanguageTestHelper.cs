/*
 * Supplies the shared canned-result test function under the class name of ModeCustomUiLockUnlock.
 */
namespace MassDeploymentTool.Models.LanguageTest.Modes
{
    internal class ModeCustomUiLockUnlockLanguageTestHelper : CommonModeLanguageTestHelper
    {
        public ModeCustomUiLockUnlockLanguageTestHelper() : base(nameof(ModeCustomUiLockUnlock))
        {
        }
    }
}

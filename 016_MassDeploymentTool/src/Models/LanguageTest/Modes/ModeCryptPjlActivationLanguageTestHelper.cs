/*
 * Supplies the shared canned-result test function under the class name of ModeCryptPjlActivation.
 */
namespace MassDeploymentTool.Models.LanguageTest.Modes
{
    internal class ModeCryptPjlActivationLanguageTestHelper : CommonModeLanguageTestHelper
    {
        public ModeCryptPjlActivationLanguageTestHelper() : base(nameof(ModeCryptPjlActivation))
        {
        }
    }
}

/*
 * Supplies the shared canned-result test function under the class name of
 * ModeSolutionLicenseManagement.
 */
namespace MassDeploymentTool.Models.LanguageTest.Modes
{
    internal class ModeSolutionLicenseManagementLanguageTestHelper : CommonModeLanguageTestHelper
    {
        public ModeSolutionLicenseManagementLanguageTestHelper() : base(nameof(ModeSolutionLicenseManagement))
        {
        }
    }
}

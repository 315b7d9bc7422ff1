using System.Linq;
using System.Resources;
using MassDeploymentTool.Models;
using Umbrella.PF.Control.Deploy;
using Xunit;

namespace MassDeploymentTool.Tests
{
    /// <summary>The password mode's checks of the new password before any device is touched.</summary>
    public class ModePasswordSettingsTests
    {
        /// <summary>
        /// Each row passes the checks that the rows above it fail. This pins down which rule is
        /// reported when several are broken.
        /// </summary>
        [Theory]
        [InlineData("Ab1!", "Ab1!", "ERROR_PASSWORD_TOO_SHORT")]
        [InlineData("abcdefgh", "abcdefgh", "ERROR_PASSWORD_WEAK")]
        [InlineData("Pass word1!", "Pass word1!", "ERROR_PASSWORD_PROHIBITED")]
        [InlineData("Abcdefg1!", "Abcdefg2!", "ERROR_PASSWORD_MISMATCH")]
        [InlineData("Abcdefg1!", "Abcdefg1!", null)]
        public void PreExecute_ReportsTheFirstBrokenRule(string password, string confirmed, string messageKey)
        {
            var mode = new ModePasswordSettings(_ => { });
            mode.NewPassword.Value = password;
            mode.NewPasswordConfirmed.Value = confirmed;

            var (ok, message) = mode.PreExecute(Enumerable.Empty<SettingProfile>());

            // A null key means the password passes and no message comes back.
            Assert.Equal(messageKey == null, ok);
            // The text is looked up from the same resources, so the test holds in any UI culture.
            var resources = new ResourceManager("MassDeploymentTool.Properties.Resources", typeof(ModePasswordSettings).Assembly);
            Assert.Equal(messageKey == null ? null : resources.GetString(messageKey), message);
        }
    }
}

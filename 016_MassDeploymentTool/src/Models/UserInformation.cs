/*
 * Captures the current user's name, administrator role, UI culture and formatting culture at
 * construction, for the application log. Each value is read in its own try block, so one failure
 * leaves only that property at its default, and ToString formats the values as an indented block.
 */
using System.Globalization;
using System.Security.Principal;
using System.Text;

namespace MassDeploymentTool.Models
{
    internal class UserInformation
    {
        public bool IsAdministrator { get; private set; }
        public string UserName { get; private set; } = string.Empty;
        public string Locale { get; private set; } = string.Empty;
        public string Language { get; private set; } = string.Empty;

        public UserInformation()
        {
            try
            {
                IsAdministrator = IsAdmin();
            }
            catch (System.Exception)
            {
            }
            try
            {
                UserName = System.Environment.UserName;
            }
            catch (System.Exception)
            {
            }
            try
            {
                // Locale holds the UI culture and Language holds the formatting culture, both as
                // culture names such as en-US.
                Locale = CultureInfo.CurrentUICulture.ToString();
            }
            catch (System.Exception)
            {
            }
            try
            {
                Language = CultureInfo.CurrentCulture.ToString();
            }
            catch (System.Exception)
            {
            }
        }

        private static bool IsAdmin()
        {
            WindowsIdentity winId = WindowsIdentity.GetCurrent();
            WindowsPrincipal winPrincipal = new WindowsPrincipal(winId);
            // Checks the role of the process token, so under User Account Control an administrator
            // running without elevation reports false.
            return winPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("User Information");
            sb.AppendLine();
            sb.AppendLine("  User Name     : " + UserName);
            sb.AppendLine("  Administrator : " + IsAdministrator.ToString());
            sb.AppendLine("  Locale        : " + Locale);
            sb.AppendLine("  Language      : " + Language);

            return sb.ToString();
        }
    }
}

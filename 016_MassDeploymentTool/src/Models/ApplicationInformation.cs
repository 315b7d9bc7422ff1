/*
 * Collects the entry assembly's version and file location plus the process's current directory
 * once, at construction, for the application log. Each value is read in its own try block, so a
 * failure leaves only that property as an empty string. ToString lays the three values out as an
 * indented block.
 */
using System.Reflection;
using System.Text;

namespace MassDeploymentTool.Models
{
    internal class ApplicationInformation
    {
        public string ApplicationPath { get; private set; } = string.Empty;
        public string ExecutingPath { get; private set; } = string.Empty;
        public string ApplicationVersion { get; private set; } = string.Empty;

        public ApplicationInformation()
        {
            try
            {
                // GetEntryAssembly can return null when there is no managed entry point; the
                // resulting exception is swallowed and the version stays empty. Version.ToString
                // gives the dotted form, such as 1.2.0.0.
                var version = Assembly.GetEntryAssembly().GetName().Version;

                ApplicationVersion = version.ToString();
            }
            catch (System.Exception)
            {
            }
            try
            {
                Assembly execAssembly = System.Reflection.Assembly.GetEntryAssembly();
                ApplicationPath = execAssembly.Location;
            }
            catch (System.Exception)
            {
            }
            try
            {
                // This is the working directory at construction time, which can differ from the
                // folder in ApplicationPath when the program is started from elsewhere.
                ExecutingPath = System.Environment.CurrentDirectory;
            }
            catch (System.Exception)
            {
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Application Information");
            sb.AppendLine();
            sb.AppendLine("  Application Path    : " + ApplicationPath);
            sb.AppendLine("  Executing Path      : " + ExecutingPath);
            sb.AppendLine("  Application Version : " + ApplicationVersion);

            return sb.ToString();
        }
    }
}

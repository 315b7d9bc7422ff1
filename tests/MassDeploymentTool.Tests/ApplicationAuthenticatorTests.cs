using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using MassDeploymentTool.Models;
using Xunit;
using Xunit.Abstractions;

// Mono shares the programs' assemblies between domains: after the domains of the test below have
// run them, the other tests now and then no longer find their methods (and when they run beside
// it, Mono crashes now and then). So the test classes run one after another, that one last.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("MassDeploymentTool.Tests.DomainTestsLast", "MassDeploymentTool.Tests")]

namespace MassDeploymentTool.Tests
{
    public class DomainTestsLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections) =>
            testCollections.OrderBy(c => c.DisplayName.EndsWith(nameof(ApplicationAuthenticatorTests), StringComparison.Ordinal));
    }

    /// <summary>016's EULA check, and 011's when 016 starts it, each hashing the EULA text of its entry assembly.</summary>
    public class ApplicationAuthenticatorTests
    {
        /// <summary>
        /// 016's exe is started in a domain of its own, so it is that domain's entry assembly as at
        /// a real start. WPF is not in Mono: an empty PresentationFramework lets the runtime find
        /// its Main, whose App then fails to load; the check then runs in that domain. 011 is then
        /// started the same way, as 016's menu starts it from 016's folder.
        /// </summary>
        [Fact]
        public void AlreadyAccepted_RefusesUntilOkStoresTheAcceptance()
        {
            var domain = Start(typeof(ApplicationAuthenticator).Assembly.Location);
            var editor = Start(typeof(SettingFileEditor.Models.ApplicationAuthenticator).Assembly.Location);
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            var userData = Path.Combine(Path.GetTempPath(), "eula-" + Guid.NewGuid().ToString("N"));
            try
            {
                // LocalApplicationData, where the acceptance is stored, of a user who has not accepted.
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", userData);
                domain.DoCallBack(Check);
                editor.DoCallBack(CheckEditor);

                Assert.Equal(new object[] { "MassDeploymentTool", false, true }, (object[])domain.GetData("result"));
                Assert.Equal(new object[] { "SettingFileEditor", true }, (object[])editor.GetData("result"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
                AppDomain.Unload(domain);
                AppDomain.Unload(editor);
                if (Directory.Exists(userData))
                {
                    Directory.Delete(userData, true);
                }
            }
        }

        private static AppDomain Start(string exe)
        {
            var domain = AppDomain.CreateDomain(Path.GetFileNameWithoutExtension(exe), null, AppDomain.CurrentDomain.SetupInformation);
            domain.DoCallBack(ResolvePresentationFramework);
            Assert.ThrowsAny<Exception>(() => domain.ExecuteAssembly(exe));
            return domain;
        }

        private static void ResolvePresentationFramework()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
            {
                if (!e.Name.StartsWith("PresentationFramework,", StringComparison.Ordinal))
                {
                    return null;
                }
                var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework"), AssemblyBuilderAccess.Run);
                assembly.DefineDynamicModule("PresentationFramework").DefineType("System.Windows.Application", TypeAttributes.Public).CreateType();
                return assembly;
            };
        }

        private static void Check()
        {
            var before = ApplicationAuthenticator.AlreadyAccepted;
            // What Authenticate does once EulaWindow's OK has run.
            typeof(ApplicationAuthenticator).GetMethod("AgreeToEula", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            AppDomain.CurrentDomain.SetData("result", new object[] { Assembly.GetEntryAssembly()?.GetName().Name, before, ApplicationAuthenticator.AlreadyAccepted });
        }

        private static void CheckEditor()
        {
            AppDomain.CurrentDomain.SetData("result", new object[] { Assembly.GetEntryAssembly()?.GetName().Name, SettingFileEditor.Models.ApplicationAuthenticator.AlreadyAccepted });
        }
    }
}

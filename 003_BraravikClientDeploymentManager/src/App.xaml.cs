using System.Windows;

namespace Braravik.Client.DeploymentManager
{
    public partial class App : Application
    {
    }
}

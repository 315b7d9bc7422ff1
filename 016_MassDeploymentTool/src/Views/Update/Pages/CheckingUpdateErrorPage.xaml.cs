using System.Windows.Controls;

namespace MassDeploymentTool.Views.Update.Pages
{
    /// <summary>
    /// A page of the update window; its view model is set as DataContext by the navigation
    /// service.
    /// </summary>
    public partial class CheckingUpdateErrorPage : Page
    {
        public CheckingUpdateErrorPage()
        {
            InitializeComponent();
        }
    }
}

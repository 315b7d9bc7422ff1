using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// Plain view; the code that opens it sets its view model as DataContext.
    /// </summary>
    public partial class ClientTaskDetailPage : Page
    {
        public ClientTaskDetailPage()
        {
            InitializeComponent();
        }
    }
}

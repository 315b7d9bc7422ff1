using System.Windows.Controls;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// Shows a client task's details; its view model (InstantTaskDetailViewModel) is the DataContext.
    /// </summary>
    public partial class ClientTaskDetailPage : Page
    {
        public ClientTaskDetailPage(Livet.ViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
        }
    }
}

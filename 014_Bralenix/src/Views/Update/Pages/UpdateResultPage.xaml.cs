using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views.Update.Pages
{
    /// <summary>
    /// The code that opens it sets its view model as DataContext.
    /// </summary>
    public partial class UpdateResultPage : Page
    {
        public UpdateResultPage()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views
{
    /// <summary>
    /// The code that opens it sets its view model as DataContext.
    /// </summary>
    public partial class SmartFilterDialog : Window
    {
        public SmartFilterDialog()
        {
            InitializeComponent();
        }

        /// <summary>A double click on a condition row edits it; the view model reads the grid's selected row.</summary>
        private void ConditionsGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            (DataContext as ViewModels.SmartFilterDialogViewModel)?.ConditionsDoubleClickCommand.Execute(sender);
        }
    }
}

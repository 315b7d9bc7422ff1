/*
 * A progress window that forwards its Loaded and Closing events to the view model's commands and
 * removes the title-bar icon after its source is initialized.
 */
using UmbrellaUIModules.Views.Helper;
using System.Windows;
using System.Windows.Controls;

namespace MassDeploymentTool.Views
{
    public partial class ApplyProgressWindow : Window
    {
        public ApplyProgressWindow()
        {
            InitializeComponent();
            // Nothing runs when DataContext is not an ApplyProgressWindowViewModel.
            Loaded += (sender, e) => (DataContext as ViewModels.ApplyProgressWindowViewModel)?.ViewLoadedCommand.Execute();
            Closing += (sender, e) => (DataContext as ViewModels.ApplyProgressWindowViewModel)?.ViewClosingCommand.Execute();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            IconHelper.RemoveIcon(this);
        }
    }
}

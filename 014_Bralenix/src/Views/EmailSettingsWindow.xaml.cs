using System.Windows;
using System.Windows.Controls;

namespace Bralenix.Views
{
    /// <summary>
    /// The code that opens it sets its view model as DataContext.
    /// </summary>
    public partial class EmailSettingsWindow : Window
    {
        public EmailSettingsWindow()
        {
            InitializeComponent();
            // The view model only records acceptance; the window closes once it has.
            DataContextChanged += (sender, e) => (e.NewValue as ViewModels.EmailSettingsWindowViewModel)?.AcceptCommand.Subscribe(() => Close());
        }
    }
}

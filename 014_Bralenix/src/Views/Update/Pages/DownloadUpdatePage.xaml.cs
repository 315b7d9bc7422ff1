/*
 * Code-behind for the download-update page. When the page unloads, it tells the view model taken
 * from DataContext to dispose its observables.
 */
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels.Update;

namespace Bralenix.Views.Update.Pages
{
    /// <summary>
    /// DownloadUpdatePage.xaml の相互作用ロジック
    /// </summary>
    public partial class DownloadUpdatePage : Page
    {
        private DownloadUpdatePageViewModel Vm
        {
            get { return (this.DataContext as DownloadUpdatePageViewModel); }
        }
        public DownloadUpdatePage()
        {
            InitializeComponent();
            this.Unloaded += new RoutedEventHandler( MainPage_Unloaded );
        }
        private void MainPage_Unloaded( object sender, RoutedEventArgs e )
        {
            // Vm is null when DataContext is not a DownloadUpdatePageViewModel, and then this call
            // throws.
            Vm.DisposeIObservable();
        }
    }
}

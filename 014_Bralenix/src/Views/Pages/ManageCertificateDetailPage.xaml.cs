/*
 * Code-behind for the certificate detail page. The constructor takes the navigation service and
 * the detail view model, binds the view model as DataContext and builds the XAML. On load the page
 * slides in from the right.
 */
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// ManageCertificateDetailPage.xaml の相互作用ロジック
    /// </summary>
    public partial class ManageCertificateDetailPage : Page
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="vm"></param>
        public ManageCertificateDetailPage(
            IPageNavigationService pageNavigationService,
            ManageCertificateDetailViewModel vm)
        {
            // Must come before InitializeComponent so the bindings attach to the view model when
            // they are created.
            DataContext = vm;
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            PageStyleAnimationHelper.BeginTransitAnimation(
                this, 
                PageStyleAnimationHelper.TransitionType.OnLoadAnimationFromRight
            );
        }
    }
}

/*
 * Code-behind for the client task page. It binds the Azure ClientTaskPageViewModel as DataContext
 * before building the XAML and plays the slide-in-from-right transition when the grid loads. No
 * other logic is in this class.
 */
using System.Windows;
using System.Windows.Controls;
using Bralenix.ViewModels.Azure;
using Bralenix.Views.Pages.PageNavigations;

namespace Bralenix.Views.Pages
{
    /// <summary>
    /// ClientTaskPage.xaml の相互作用ロジック
    /// </summary>
    public partial class ClientTaskPage : Page
    {

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="vm"></param>
        public ClientTaskPage(ClientTaskPageViewModel vm)
        {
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

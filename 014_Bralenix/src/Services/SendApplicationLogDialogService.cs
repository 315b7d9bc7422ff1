/*
 * Shows the EULA window as a dialog, with a view model whose close action closes that same window.
 */
using Bralenix.ViewModels;
using Bralenix.Views;
using UmbrellaUIModules.Services;

namespace Bralenix.Services
{
    public class SendApplicationLogDialogService : DialogServiceCommon
    {
        /// <summary>
        /// The base class is built with a null argument.
        /// </summary>
        public SendApplicationLogDialogService() : base(null)
        {

        }
        public void ShowEulaPpDialog()
        {
            var dialog = new EulaWindow();
            var dialogViewModel = new EulaWindowViewModel(
                () => { dialog.Close(); }
            );
            dialog.DataContext = dialogViewModel;
            ShowDialog(dialog);
        }
    }
}

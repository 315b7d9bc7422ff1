/*
 * Shows an internal-error dialog on the UI thread and then ends the process with exit code 1, and
 * a static flag makes later calls return at once.
 */
using System.Threading.Tasks;
using System.Windows;
using Bralenix.Properties;
using System;

namespace Bralenix.Services
{
    internal class DbAccessErrorDialogService
    {
        static bool _isShowing = false;
        public static async Task ShowErrorAndExit()
        {
            if (_isShowing)
            {
                return;
            }
            // The flag is set before the background hop, so any call made after this point returns
            // early and the flag is never cleared.
            _isShowing = true;
            await Task.Run(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    var mainWindowService = new MainWindowService();
                    mainWindowService.ShowErrorDialog(Resources.Message_Error_Internal);
                    Environment.Exit(1);
                });
            });
        }
    }
}

/*
 * Startup first verifies the signatures of files in the current folder and its subfolders, and any
 * exception from that check ends the process with exit code 1 before any window exists. Only then
 * is the advanced-mode flag read and the main window shown.
 */
using System;
using System.Diagnostics;
using System.Windows;
using SettingFileEditor.Models;
using SettingFileEditor.Views.Helper;
using Umbrella.BackgroundService.Signature;

namespace SettingFileEditor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                WinVerifyTrustClass.VerifySignatureCurrentFolderAndSubFolder();
            }
            catch (Exception)
            {
                Environment.Exit(1);
            }
            // The flag comes from the raw startup arguments and is passed once into the main
            // window's constructor.
            var isAdvanceMode = AdvancedModeManager.CheckAdvancedMode(e.Args);
            WindowHelper.SetWindowTop(Process.GetCurrentProcess().MainWindowHandle);
            var mainwindow = new MainWindow(isAdvanceMode);
            mainwindow.Show();
        }

    }
}

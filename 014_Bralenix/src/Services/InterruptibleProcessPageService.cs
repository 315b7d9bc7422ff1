#if SEC
using System;
using System.Runtime.CompilerServices;
using Bralenix.ViewModels.Update;
using Bralenix.Views.Update;
using Bralenix.Views.Update.Pages;
using System.Windows;
#endif

namespace Bralenix.Services;

#if SEC
internal class InterruptibleProcessPageService : UmbrellaUIModules.Services.DialogServiceCommon, IProcessingWindowService
{
    public InterruptibleProcessPageService(Window? ownerWindow = null) : base(ownerWindow)
    { }

    public void ShowDialog() { }

    public void ShowDialog(
        string title,
        string body,
        Action cancelAction,
        System.Reactive.Subjects.Subject<(bool result, string desc)> navigateSubject)
    {
        var dlg = new CheckingAppliUpdateWindow { Title = title };
        using var vm = new InterruptibleProcessPageVm(
            body,
            cancelAction,
            () => dlg.Close(),
            navigateSubject,
            new InterruptibleProcessingPageNavigationService(dlg.Frame.NavigationService),
            false);
        dlg.SetStartPage(
            new CheckingUpdateNowPage
            {
                DataContext = vm
            });
        ShowDialog(dlg);
        vm.DisposeIObservable();
    }

    public void ShowDialogWithNoSuccessPage(
        string title,
        string body,
        Action cancelAction,
        System.Reactive.Subjects.Subject<(bool result, string desc)> navigateSubject)
    {
        var dlg = new CheckingAppliUpdateWindow { Title = title };
        using var vm = new InterruptibleProcessPageVm(
            body,
            cancelAction,
            () => dlg.Close(),
            navigateSubject,
            new InterruptibleProcessingPageNavigationService(dlg.Frame.NavigationService),
            true);
        dlg.SetStartPage(
            new CheckingUpdateNowPage
            {
                DataContext = vm
            });
        ShowDialog(dlg);
        vm.DisposeIObservable();
    }
}
#endif

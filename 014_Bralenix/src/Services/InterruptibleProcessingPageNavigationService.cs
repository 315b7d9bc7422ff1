#if SEC
using System;
using Bralenix.Views.Update.Pages;
using Bralenix.ViewModels.Update;

namespace Bralenix.Services;

internal class InterruptibleProcessingPageNavigationService : IProcessingWindowNavigationService
{
    private System.Windows.Navigation.NavigationService NavigationService { get; }

    public InterruptibleProcessingPageNavigationService(System.Windows.Navigation.NavigationService navigationService)
    {
        NavigationService = navigationService;
    }

    public void NavigateToErrorPage(CheckingUpdateErrorPageViewModel vm)
    {
        NavigateTo(() => new CheckingUpdateErrorPage(), vm);
    }

    public void NavigateToConfirmUpdatePage(ConfirmUpdatePageViewModel vm)
    {
        // 通常起動なので、このメソッドは使われない
        DoNothing();
    }

    public void NavigateToDownloadUpdatePage(DownloadUpdatePageViewModel vm)
    {
        // 通常起動なので、このメソッドは使われない
        DoNothing();
    }

    public void NavigateToUpdateResultPage(UpdateResultPageViewModel vm)
    {
        NavigateTo(() => new UpdateResultPage(), vm);
    }

    private void NavigateTo<T>(Func<System.Windows.FrameworkElement> creatElement, T vm)
    {
        var element = creatElement();
        element.DataContext = vm;
        NavigationService.Navigate(element);
    }

    private static void DoNothing()
    {
    }
}
#endif

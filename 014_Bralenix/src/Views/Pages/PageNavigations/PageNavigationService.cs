/*
 * Wraps a WPF NavigationService with a stack of the pages it has navigated to. Before each forward
 * or back move it records the type of the page on top, so callers can ask which page was shown
 * before the latest navigation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Bralenix.Views.Pages.PageNavigations
{
    public class PageNavigationService : IPageNavigationService
    {
        private NavigationService NavigationService { get; }
        private Type BeforePageClassType { get; set; }
        private Stack<Page> PageList { get; } = new Stack<Page>();
        public PageNavigationService(NavigationService service)
        {
            NavigationService = service;
        }

        public void NavigateTo(Page page)
        {
            RenewBeforePageClassName();

            PageList.Push(page);
            // The page is pushed even when no navigation service is present, because the call
            // after it is null-conditional.
            NavigationService?.Navigate(page);
        }

        public void GoBack()
        {
            RenewBeforePageClassName();

            NavigationService?.GoBack();
            PageList.Pop();
        }

        public Type GetBeforePageClassType() => BeforePageClassType;

        private void RenewBeforePageClassName()
        {
            // On the first navigation the stack is empty, so the recorded type is null.
            BeforePageClassType = PageList.Count > 0 ? PageList.Peek().GetType() : null;
        }
    }
}

/*
 * Page navigation contract: go to a page, go back, and report the previous page's type.
 */
using System;
using System.Windows.Controls;

namespace Bralenix.Views.Pages.PageNavigations
{
    public interface IPageNavigationService
    {
        void NavigateTo(Page page);

        void GoBack();

        Type GetBeforePageClassType();
    }
}

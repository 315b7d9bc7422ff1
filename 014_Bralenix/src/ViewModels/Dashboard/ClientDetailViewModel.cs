/*
 * Shows a given list of clients in a window: the constructor fills a bindable collection from it,
 * and the OK command closes the window it was handed.
 */
using System;
using Bralenix.ViewModels.ContentVMs;
using Livet;
using Reactive.Bindings;
using System.Collections.Generic;
using System.Windows;

namespace Bralenix.ViewModels.Dashboard
{
    public class ClientDetailViewModel : ViewModel
    {
        #region Command
        public ReactiveCommand OkCommand { get; } = new ReactiveCommand();
        #endregion

        #region Prop
        public ReactiveCollection<ClientItemViewModel> ClientDetailList { get; } = new ReactiveCollection<ClientItemViewModel>();
        #endregion
        public ClientDetailViewModel(List<ClientItemViewModel> clientList,Window crWindow)
        {
            // Copied once in list order, so later changes to clientList do not reach the view.
            clientList.ForEach(t =>
            {                
                ClientDetailList.Add(t);
            });
            OkCommand.Subscribe(_ => crWindow.Close());
        }
    }
}

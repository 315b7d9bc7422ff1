/*
 * Wraps a ClientMaintenanceInfoViewModel created in the constructor and exposes it for binding;
 * DisposeIObservable forwards to the child first, detaching its subscription, and then disposes
 * this view model.
 */
using Livet;
using Reactive.Bindings;

namespace Bralenix.ViewModels.Dashboard
{
    public class ClientSummaryViewModel : ViewModel
    {
        #region Prop
        /// <summary>
        /// クライアント情報管理ビュー
        /// </summary>
        public ReactiveProperty<ClientMaintenanceInfoViewModel> ClientMaintenanceInfoViewModel { get; } = new ReactiveProperty<ClientMaintenanceInfoViewModel>();
        #endregion

        /// <summary>
        /// インスタンス生成
        /// </summary>
        public ClientSummaryViewModel()
        {
            ClientMaintenanceInfoViewModel.Value = new ClientMaintenanceInfoViewModel();
        }

        public void DisposeIObservable()
        {
            ClientMaintenanceInfoViewModel.Value.DisposeIObservable();
            base.Dispose();
        }
    }
}

/*
 * Keeps dashboard counts of clients whose software is older than the master version. Client lists
 * pushed through the static subject on ClientTabViewModel arrive in UpdateData. UpdateData
 * rebuilds the outdated list, the counts and two one-point chart series. ShowClientCommand is
 * enabled only while the outdated count is above zero, and it opens a detail view on a snapshot of
 * that list.
 */
using Bralenix.Services;
using Bralenix.ViewModels.Azure;
using Bralenix.ViewModels.ContentVMs;
using LiveCharts;
using Livet;
using Reactive.Bindings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels.Dashboard
{
    public class ClientMaintenanceInfoViewModel : ViewModel
    {
        #region Rx Props

        private IObservable<List<ClientItemViewModel>> ClientListObservable { get; set; }
        /// <summary>
        /// Held so DisposeIObservable can detach this view model from the static subject.
        /// </summary>
        private IDisposable ClientListSubscribe { get; }

        #endregion Rx Props

        #region Prop

        public ReactiveProperty<ChartValues<int>> OldSoftwareClientCount { get; } = new ReactiveProperty<ChartValues<int>>(new ChartValues<int>());

        public ReactiveProperty<ChartValues<int>> NewestSoftwareClientCount { get; } = new ReactiveProperty<ChartValues<int>>(new ChartValues<int>());

        public ReactiveProperty<int> TotalClientCount { get; } = new ReactiveProperty<int>();

        public ReactiveProperty<int> OldSoftwareCount { get; } = new ReactiveProperty<int>();

        public ReactiveCollection<ClientItemViewModel> OldVersionClientItems { get; set; } = new ReactiveCollection<ClientItemViewModel>();

        #endregion Prop

        #region コマンド

        /// <summary>
        /// クライアントのバージョンが古いソフトウェアの詳細表示
        /// </summary>
        public ReactiveCommand ShowClientCommand { get; }

        #endregion コマンド

        public ClientMaintenanceInfoViewModel()
        {
            ClientListObservable = ClientTabViewModel.UpdateClientMaintenanceInfoPanelSubject;
            ClientListSubscribe = ClientListObservable.Subscribe(UpdateData);
            // The enabled state follows OldSoftwareCount: a count of 0 disables the command and a
            // count of 3 enables it.
            ShowClientCommand = this.OldSoftwareCount.Select(x => x > 0).ToReactiveCommand();
            // ToList passes a new list, so a later UpdateData that clears the collection does not
            // change the list already handed to the detail view.
            ShowClientCommand.Subscribe(_ => ShowClientDetail(OldVersionClientItems.ToList()));
        }

        /// <summary>
        /// 購読解除
        /// </summary>
        public void DisposeIObservable()
        {
            ClientListSubscribe?.Dispose();
            ClientListObservable = null;
            this.Dispose();
        }

        public void UpdateData(List<ClientItemViewModel> clientList)
        {
            TotalClientCount.Value = clientList.Count;
            // The outdated list is rebuilt from scratch on each update, so no entries from the
            // previous list remain.
            OldVersionClientItems.Clear();
            var masterVersion = AppInfo.GetProductVersion(AppInfo.Pro4RegistryPath);

            //クライアントのバージョンが古いソフトウェア数を計算
            clientList.Where(x => AppInfo.IsNeedUpdateClient(masterVersion, x.Version.Value)).ToList().ForEach(OldVersionClientItems.Add);
            OldSoftwareCount.Value = OldVersionClientItems.Count;
            // グラフ生成
            this.OldSoftwareClientCount.Value = new ChartValues<int>() { OldSoftwareCount.Value };
            // Each update replaces both series with new one-element collections; for example, 10
            // clients with 3 outdated give 3 and 7.
            this.NewestSoftwareClientCount.Value = new ChartValues<int>()
            {
                GetNoNeedUpdateClient(TotalClientCount.Value, OldSoftwareCount.Value)
            };
        }

        public static int GetNoNeedUpdateClient(int total, int error)
        {
            // With no clients this returns 1, not 0; otherwise it returns total minus outdated, so
            // (0, 0) gives 1 and (5, 2) gives 3.
            if (total == 0)
            {
                return 1;
            }
            return total - error;
        }

        public static void ShowClientDetail(List<ClientItemViewModel> clientList)
        {
            var dashboardService = new DashboardService();
            dashboardService.ShowClientDetail(clientList);
        }
    }
}

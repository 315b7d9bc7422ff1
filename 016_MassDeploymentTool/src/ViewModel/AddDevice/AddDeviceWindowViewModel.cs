/*
 * Drives the add-device window. A saved setting picks the group source, and a discovery refresh
 * runs when the view loads or Refresh is invoked. When the refresh completes, the group whose
 * category matches the setting is selected, and its found devices are mirrored into a filterable
 * list. The selection state of those items decides whether adding is enabled and sets the
 * three-state "all checked" value. canRefresh is false while a refresh is pending and feeds both
 * RefreshCommand and IsSearching. A new token source is created per refresh and is cancelled by
 * cancel-search or by closing the view.
 */
using MassDeploymentTool.Models;
using MassDeploymentTool.Services;
using MassDeploymentTool.ViewModels;
using Reactive.Bindings;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Device;

namespace MassDeploymentTool.ViewModels.AddDevice
{
    public class AddDeviceWindowViewModel : Livet.ViewModel
    {
        /// <summary>
        /// Group source, fixed at construction by the saved dependency setting; every refresh and
        /// the group list go through it.
        /// </summary>
        private readonly IGroupGetter _model;
        public FilteringList<FoundDeviceDispObj> FoundDeviceCollectionView { get; }
        public ReactiveProperty<GroupViewModel> SelectedGroup { get; }
        public ReactiveProperty<bool> IsNowBraleNixDependency { get; }
        public ReadOnlyReactiveCollection<GroupViewModel> GroupList { get; }
        public ReactiveCommand RefreshCommand { get; }
        public ReactiveProperty<bool> IsSearching { get; }
        public ReactiveProperty<bool> LeftSideIsHidden { get; } = new ReactiveProperty<bool>(false);
        public ReactiveCommand LeftSideButtonCommand { get; } = new ReactiveCommand();
        public ReactiveProperty<string> FilterText { get; } = new ReactiveProperty<string>();
        public ReactiveProperty<bool?> IsAllCheck { get; } = new ReactiveProperty<bool?>(false);
        /// <summary>
        /// Token for the current discovery; refreshAsync disposes and replaces it each run.
        /// </summary>
        private CancellationTokenSource _DiscoveryCancellationTokenSource { get; set; }
        public ReactiveCommand AddDeviceCommand { get; }
        public ReactiveCommand ViewLoadedCommand { get; } = new ReactiveCommand();
        public ReactiveCommand ViewClosingCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// False from the start of a refresh until the model's callback or an error handler sets it
        /// true; it gates RefreshCommand and drives IsSearching.
        /// </summary>
        private ReactiveProperty<bool> canRefresh = new ReactiveProperty<bool>(false);
        public ReactiveCommand ReleaseFilterCommand { get; } = new ReactiveCommand();

        /// <summary>
        /// Gates AddDeviceCommand; it is written on view-list changes, on the selected group's
        /// IsAnySelected, and reset to false at each refresh.
        /// </summary>
        private ReactiveProperty<bool> CanAddDevice { get; } = new ReactiveProperty<bool>();

        public ReactiveCommand CancelSearchingCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        public AddDeviceWindowViewModel(AddDeviceWindowService addDeviceWindowService)
        {
            this.FoundDeviceCollectionView = new FilteringList<FoundDeviceDispObj>(
            (FoundDeviceDispObj f, string filterText) => { return f.ContainsKeywordInElements(filterText); });

            this.IsNowBraleNixDependency = new ReactiveProperty<bool>(Properties.Settings.Default.IsNowBRAdminDependency);

            LeftSideButtonCommand.Subscribe(_ => LeftSideIsHidden.Value = !LeftSideIsHidden.Value);

            if (IsNowBraleNixDependency.Value)
            {
                this._model = new GroupGetterViaBRAdmin();
            }
            else
            {
                this._model = new GroupGetterForSearch();
            }

            this.GroupList = _model.GroupList.ToReadOnlyReactiveCollection(g => new GroupViewModel(g));
            // Recomputes add-enablement and all-check whenever the visible list changes, for
            // example after filtering.
            FoundDeviceCollectionView.ViewList.ToCollectionChanged().Subscribe(_ =>
            {
                this.CanAddDevice.Value = FoundDeviceCollectionView.ViewList.Where(e => e.IsSelected.Value).Any();
                this.updateIsAllCheck();
            });

            this.SelectedGroup = new ReactiveProperty<GroupViewModel>();
            // Holds the previous group's item subscription so a group switch can stop it before
            // the list is cleared.
            IDisposable disposable = null;
            this.SelectedGroup.Where(g => g != null).Subscribe(g =>
            {
                FoundDeviceCollectionView.AllItemsList.ToList().ForEach(o => o.IsSelected.Value = false);//いったん、今の選択をすべて解除してからFoundDevice配列を初期化する。
                // Disposing before Clear keeps late additions from the old group out of the new
                // group's list.
                disposable?.Dispose();
                FoundDeviceCollectionView.Clear();
                disposable = g.FoundDeviceDispObjs.ToCollectionChanged().Where(e => e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add).Subscribe(o =>
                {
                    this.FoundDeviceCollectionView.Add(o.Value);
                    updateIsAllCheck();
                });
                g.IsAnySelected.Subscribe(b =>
                {
                    this.CanAddDevice.Value = b;
                    updateIsAllCheck();
                });
                // Items already in the group are added in bulk; later additions arrive through the
                // subscription above.
                FoundDeviceCollectionView.AddRange(g.FoundDeviceDispObjs);
            });

            this.ViewLoadedCommand.Subscribe(() => runRefresh());

            this.RefreshCommand = canRefresh.ToReactiveCommand();
            this.RefreshCommand.Subscribe(() => runRefresh());

            // True only while refresh is disabled and the non-dependency source is in use: with
            // canRefresh false and the setting false, it yields true.
            this.IsSearching = canRefresh.Select(can => !can && !IsNowBraleNixDependency.Value).ToReactiveProperty();

            this.ReleaseFilterCommand.Subscribe(() => FilterText.Value = null);

            this.AddDeviceCommand = CanAddDevice.ToReactiveCommand();
            this.AddDeviceCommand.Subscribe(() =>
            {
                // Only items that pass the filter and are selected are handed over, as a deferred
                // LINQ query.
                var devices = FoundDeviceCollectionView.ViewList.Where(e => e.IsSelected.Value).Select((e) => { return e.DeviceData; });
                addDeviceWindowService.DeviceSelected(devices);
            });

            this.CancelSearchingCommand.Subscribe(_ => _DiscoveryCancellationTokenSource?.Cancel());
            this.CancelCommand.Subscribe(() => addDeviceWindowService.DeviceSelectionCanceled());

            this.FilterText.Subscribe((filterWord) => this.FoundDeviceCollectionView.Filter(filterWord));
            this.ViewClosingCommand.Subscribe(_ => _DiscoveryCancellationTokenSource?.Cancel());
        }

        private async Task refreshAsync()
        {
            // Each refresh gets its own source, so a cancel only affects the discovery started
            // last.
            _DiscoveryCancellationTokenSource?.Dispose();
            _DiscoveryCancellationTokenSource = new CancellationTokenSource();

            // Refresh and add are disabled, and all-check cleared, before awaiting so the UI
            // cannot act on stale results.
            canRefresh.Value = false;
            IsAllCheck.Value = false;
            CanAddDevice.Value = false;

            // The callback re-enables refresh when the model invokes it; ConfigureAwait(true)
            // resumes on the captured context before bound properties are set.
            await _model.UpdateAsync(
                () => canRefresh.Value = true,
                _DiscoveryCancellationTokenSource.Token).ConfigureAwait(true);

            FoundDeviceCollectionView?.Clear();
            // Picks the group whose category is 1 in dependency mode, else 0; First throws if none
            // matches, which runRefresh reports as an unexpected error.
            SelectedGroup.Value = GroupList.Where((g) =>
            {
                return (int)g.Category == (IsNowBraleNixDependency.Value ? 1 : 0);
            }).First();
        }

        /// <summary>
        /// Runs a refresh, re-enabling refresh if it ends abnormally; errors other than
        /// cancellation are shown in the error window.
        /// </summary>
        private async void runRefresh()
        {
            try
            {
                await refreshAsync().ConfigureAwait(true);
            }
            catch (OperationCanceledException)
            {
                // Cancellation only re-enables refresh, without showing an error.
                canRefresh.Value = true;
            }
            catch
            {
                canRefresh.Value = true;
                ErrorWindowManager.ShowError(Properties.Resources.ERROR_UNEXPECTED);
            }
        }

        /// <summary>
        /// Yields true when the visible list is non-empty and all are selected, false when none are
        /// (an empty list included), else null; three items with one selected give null.
        /// </summary>
        private void updateIsAllCheck()
        {
            var all = FoundDeviceCollectionView.ViewList;
            if (all.Any(o => true))
            {
                if (all.All(o => o.IsSelected.Value))
                {
                    this.IsAllCheck.Value = true;
                    return;
                }
            }
            if (all.All(o => !o.IsSelected.Value))
            {
                this.IsAllCheck.Value = false;
                return;
            }
            this.IsAllCheck.Value = null;
        }
    }
}

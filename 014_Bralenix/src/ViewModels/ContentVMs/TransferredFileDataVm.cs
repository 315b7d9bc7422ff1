using Reactive.Bindings;

using Umbrella.Common.Data.TransferredFiles;
using Umbrella.Common.Util;

namespace Bralenix.ViewModels.ContentVMs
{
    public class TransferredFileDataVm
    {
        public TransferredFileDataVm(TransferredFileData data)
        {
            this.Key = new ReactiveProperty<int?>(data.Key);
            this.Size = new ReactiveProperty<string>($"{data.Size}KB");
            this.Date = new ReactiveProperty<CustomSortTimeString>(new CustomSortTimeString(data.Date, MainWindowViewModel.GlobalConfiguration?.SectionPreferences.DateFormat));
            this.FileName = new ReactiveProperty<string>(data.FileName);
            this.DbName = new ReactiveProperty<string>(data.DbName);
        }

        public ReactiveProperty<int?> Key { get; }
        public ReactiveProperty<string> Size { get; }
        public ReactiveProperty<CustomSortTimeString> Date { get; }
        public ReactiveProperty<string> FileName { get; }
        public ReactiveProperty<string> DbName { get; }
    }
}

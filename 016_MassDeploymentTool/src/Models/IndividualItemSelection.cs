using Reactive.Bindings;

namespace MassDeploymentTool.Models
{
    /// <summary>
    /// One item of the backup filter that the user may select.
    /// </summary>
    public class IndividualItemSelection
    {
        public IndividualItemSelection(FilterSetting filterSetting, bool isSelected)
        {
            FilterSetting = filterSetting;
            IsSelected = new ReactiveProperty<bool>(isSelected);
        }

        public FilterSetting FilterSetting { get; }

        public ReactiveProperty<bool> IsSelected { get; }
    }
}

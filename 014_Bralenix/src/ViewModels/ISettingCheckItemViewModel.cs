using System;
using Reactive.Bindings;

namespace Bralenix.ViewModels
{
    /// <summary>
    /// 設定グループをあつかうViewModel
    /// </summary>
    public interface ISettingCheckItemViewModel
    {
        /// <summary>
        /// Name shown for the setting.
        /// </summary>
        string Name { get; }

        // 親は集合のため Nullable
        ReactiveProperty<bool?> IsChecked { get; }

        // 親を再帰的に追う例: depth=3 があったらdepth=0, 1 は親
        int IndentDepth { get; }
    }
}

/*
 * Models one checkbox row in a settings list, with a display name, an indent depth and a nullable
 * check state. The state is either created by ReactivePropertyHelper from a named property of a
 * model object or held as a standalone value with a default.
 */
using Livet;
using Bralenix.Models;
using Bralenix.Models.RXHelper;
using Reactive.Bindings;

namespace Bralenix.ViewModels
{
    internal class SettingCheckItemViewModel : ViewModel, ISettingCheckItemViewModel
    {
        //項目名
        public string Name { get; }

        //チェック状態
        public ReactiveProperty<bool?> IsChecked { get; }

        //インデントの深さ
        public int IndentDepth { get; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SettingCheckItemViewModel(string itemName, object model, string nameOfProperty, int indentDepth = 1)
        {
            this.Name = itemName;
            this.IndentDepth = indentDepth;
            // The check state is tied to the property named nameOfProperty on model, through
            // ReactivePropertyHelper.
            this.IsChecked = new ReactivePropertyHelper(model).CreateReactiveProperty<bool?>(nameOfProperty);
        }
        public SettingCheckItemViewModel(string itemName, bool isCheckDefault, int indentDepth = 1)
        {
            this.Name = itemName;
            this.IndentDepth = indentDepth;
            // DistinctUntilChanged makes subscribers hear only real changes; setting the same
            // value again raises nothing.
            this.IsChecked = new ReactiveProperty<bool?>(isCheckDefault, ReactivePropertyMode.DistinctUntilChanged);
        }
    }
}

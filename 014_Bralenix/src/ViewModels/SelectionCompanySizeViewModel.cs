/*
 * Wraps one CompanySize value as a selectable item with a localized display message and a bindable
 * selected flag.
 */
using Bralenix.Properties;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.CustomerProfileData;

namespace Bralenix.ViewModels {
    /// <summary>
    /// CompanySize選択プロファイルデータビューモデルクラス
    /// </summary>
    public class SelectionCompanySizeViewModel : ViewModel, ISelectionProfileData<CompanySize> {

        /// <summary>
        /// 選択メッセージ
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Selectionに格納されているCompanySize列挙型
        /// </summary>
        public CompanySize Selection { get; }

        /// <summary>
        /// 選択状態を保持する
        /// </summary>
        public ReactiveProperty<bool> IsSelected { get; }

        /// <summary>
        /// CompanySizeに用いる文章を取得する
        /// </summary>
        /// <param name="item">CompanySize列挙型</param>
        /// <param name="isSelected">選択状態</param>
        public SelectionCompanySizeViewModel(CompanySize item, bool isSelected = false) {

            // Message is fixed at construction, so the text reflects the resource culture in
            // effect when the item is created.
            Message = EnumItemToMessageConverter(item);
            Selection = item;
            // IsSelected starts from the isSelected argument, false unless given, and is the only
            // member whose value can change after construction.
            IsSelected = new ReactiveProperty<bool>(isSelected);
        }
        /// <summary>
        /// Maps each of the seven listed sizes to its own resource string; for example,
        /// CompanySize.From100To299 gives SendApplicationLogUserControl_CompanySize3.
        /// </summary>
        public string EnumItemToMessageConverter(CompanySize item) {

            switch (item) {
            // From 1 to 9
            case CompanySize.From1To9:
                return Resources.SendApplicationLogUserControl_CompanySize1;
                // From 10 to 99 
            case CompanySize.From10To99:
                return Resources.SendApplicationLogUserControl_CompanySize2;
                // From 100 to 299 
            case CompanySize.From100To299:
                return Resources.SendApplicationLogUserControl_CompanySize3;
                // From 300 to 999
            case CompanySize.From300To999:
                return Resources.SendApplicationLogUserControl_CompanySize4;
                // From 1000 to 4999
            case CompanySize.From1000To4999:
                return Resources.SendApplicationLogUserControl_CompanySize5;
                // From 5000 to 14999
            case CompanySize.From5000To14999:
                return Resources.SendApplicationLogUserControl_CompanySize6;
                // More than 15000 
            case CompanySize.MoreThan15000:
                return Resources.SendApplicationLogUserControl_CompanySize7;
            // Any other value, including one not defined in the enum, falls back to the
            // placeholder text.
            default:
                return Resources.SendApplicationLogUserControl_CompanySizePlaceholder;
            }
        }
    }
}

/*
 * Wraps one IndustryType value as a selectable item whose Message is the localized industry label
 * and whose IsSelected flag can be bound for selection.
 */
using Bralenix.Properties;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.CustomerProfileData;

namespace Bralenix.ViewModels {
    /// <summary>
    /// Industry type選択プロファイルデータビューモデルクラス
    /// </summary>
    public class SelectionIndustryTypeViewModel : ViewModel, ISelectionProfileData<IndustryType> {

        /// <summary>
        /// 選択メッセージ
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Selectionに格納されているIndustryType列挙型
        /// </summary>
        public IndustryType Selection { get; }

        /// <summary>
        /// 選択状態を保持する
        /// </summary>
        public ReactiveProperty<bool> IsSelected { get; }

        /// <summary>
        /// IndustryTypeに用いる文章を取得する
        /// </summary>
        /// <param name="item">IndustryType列挙型</param>
        /// <param name="isSelected">選択状態</param>
        public SelectionIndustryTypeViewModel(IndustryType item, bool isSelected = false) {

            // The label is looked up once here; a later change of resource culture does not update
            // Message.
            Message = EnumItemToMessageConverter(item);
            Selection = item;
            // IsSelected starts at the isSelected argument, false by default, and is the only
            // member whose value can change after construction.
            IsSelected = new ReactiveProperty<bool>(isSelected);
        }
        /// <summary>
        /// Maps the twelve listed industries to resources numbered in case order, so Agriculture
        /// gives SendApplicationLogUserControl_Industry1 and OtherServices gives
        /// SendApplicationLogUserControl_Industry12. Combined enum values such as WholesaleRetail
        /// map to a single resource.
        /// </summary>
        public string EnumItemToMessageConverter(IndustryType item) {

            switch (item) {
            // Agriculture 
            case IndustryType.Agriculture:
                return Resources.SendApplicationLogUserControl_Industry1;
                // Mining、Utilities、FacilityServices 
            case IndustryType.MiningUtilitiesFacilityServices:
                return Resources.SendApplicationLogUserControl_Industry2;
                // Construction 
            case IndustryType.Construction:
                return Resources.SendApplicationLogUserControl_Industry3;
                // Manufacturing 
            case IndustryType.Manufacturing:
                return Resources.SendApplicationLogUserControl_Industry4;
                // Transportation、InformationAndCommunications
            case IndustryType.TransportationInformationAndCommunications:
                return Resources.SendApplicationLogUserControl_Industry5;
                // Wholesale、Retail 
            case IndustryType.WholesaleRetail:
                return Resources.SendApplicationLogUserControl_Industry6;
                // FinanceAndInsurance 
            case IndustryType.FinanceAndInsurance:
                return Resources.SendApplicationLogUserControl_Industry7;
                // RealEstate 
            case IndustryType.RealEstate:
                return Resources.SendApplicationLogUserControl_Industry8;
                // ProfessionalAndBusinessServices 
            case IndustryType.ProfessionalAndBusinessServices:
                return Resources.SendApplicationLogUserControl_Industry9;
                // EducationAndLearningSupport
            case IndustryType.EducationAndLearningSupport:
                return Resources.SendApplicationLogUserControl_Industry10;
                // MedicineWelfareAndPublicHealth 
            case IndustryType.MedicineWelfareAndPublicHealth:
                return Resources.SendApplicationLogUserControl_Industry11;
                // OtherServices 
            case IndustryType.OtherServices:
                return Resources.SendApplicationLogUserControl_Industry12;
            // Values outside these cases, such as an undefined integer cast to IndustryType,
            // return the placeholder text instead of throwing.
            default:
                return Resources.SendApplicationLogUserControl_IndustryPlaceholder;
            }
        }
    }
}

using Bralenix.Properties;
using Livet;
using Reactive.Bindings;
using Umbrella.Common.Data.CustomerProfileData;

namespace Bralenix.ViewModels {
    /// <summary>
    /// ReasonForUsing選択プロファイルデータビューモデルクラス
    /// </summary>
    public class SelectionReasonForUsingViewModel : ViewModel, ISelectionProfileData<ReasonForUsing> {

        /// <summary>
        /// 選択メッセージ
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Selectionに格納されているReasonForUsing列挙型
        /// </summary>
        public ReasonForUsing Selection { get; }

        /// <summary>
        /// 選択状態を保持する
        /// </summary>
        public ReactiveProperty<bool> IsSelected { get; }

        /// <summary>
        /// ReasonForUsingに用いる文章を取得する
        /// </summary>
        /// <param name="item">ReasonForUsing列挙型</param>
        /// <param name="isSelected">選択状態</param>
        public SelectionReasonForUsingViewModel(ReasonForUsing item, bool isSelected = false) {

            // The label is fixed when the view model is built and is not refreshed later.
            Message = EnumItemToMessageConverter(item);
            Selection = item;
            IsSelected = new ReactiveProperty<bool>(isSelected);
        }
        /// <summary>
        /// Turns each reason for use into its localized label.
        /// </summary>
        public string EnumItemToMessageConverter(ReasonForUsing item) {

            // Each reason maps to one fixed resource string; a new enum member needs its own case
            // here.
            switch (item) {
            // Test it for 2 or 3 machines or use as a templete before apply to all. 
            case ReasonForUsing.Test:
                return Resources.SendApplicationLogUserControl_Reason1;
                // Remote people or branches to validate the service and proceed with the next steps 
            case ReasonForUsing.ValidateService:
                return Resources.SendApplicationLogUserControl_Reason2;
                // Evaluation on the impact of the service in production 
            case ReasonForUsing.EvaluateService:
                return Resources.SendApplicationLogUserControl_Reason3;
                // To test this with up to 20% of the managed devices 
            case ReasonForUsing.PartialDeployment:
                return Resources.SendApplicationLogUserControl_Reason4;
                // Managing multiple companies/users 
            case ReasonForUsing.ManageMultipleCompaniesUsers:
                return Resources.SendApplicationLogUserControl_Reason5;
                // Monitor devices temporarily (i.e. new locations, or new users with troubles) 
            case ReasonForUsing.MonitorTemporarily:
                return Resources.SendApplicationLogUserControl_Reason6;
                // Manage multipurpose/small devices 
            case ReasonForUsing.ManageMultipurposeSmallDevices:
                return Resources.SendApplicationLogUserControl_Reason7;
            // Unlike the industry and company size lists, this one has no placeholder: an unknown
            // value gives an empty label.
            default:
                return "";
            }
        }
    }
}

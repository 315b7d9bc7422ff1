/*
 * The values 1 through 12 are explicit. After them, None takes 13 and the remaining names continue
 * upward, from Agriculture at 14 to WholesaleRetail at 23.
 */
namespace Umbrella.Common.Data.CustomerProfileData
{
    public enum IndustryType
    {
        Manufacturing = 1,
        Utilities = 2,
        MediaCommunications = 3,
        TransportationLogistics = 4,
        Commerce = 5,
        BankingFinanceInsurance = 6,
        RealEstate = 7,
        Education = 8,
        Healthcare = 9,
        PublicService = 10,
        ItInformationProcessing = 11,
        Other = 12,
        /// <summary>
        /// Any name inserted above this point shifts every number after it.
        /// </summary>
        None,
        // used by 014
        Agriculture,
        Construction,
        EducationAndLearningSupport,
        FinanceAndInsurance,
        MedicineWelfareAndPublicHealth,
        MiningUtilitiesFacilityServices,
        OtherServices,
        ProfessionalAndBusinessServices,
        TransportationInformationAndCommunications,
        WholesaleRetail
    }
}

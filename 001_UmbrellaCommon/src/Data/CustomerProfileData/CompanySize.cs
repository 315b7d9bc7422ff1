/*
 * The values start at 1, so SizeClass1 through SizeClass7 are 1 to 7, None is 8, and each later
 * name continues upward from 9.
 */
namespace Umbrella.Common.Data.CustomerProfileData
{
    public enum CompanySize
    {
        SizeClass1 = 1,
        SizeClass2,
        SizeClass3,
        SizeClass4,
        SizeClass5,
        SizeClass6,
        SizeClass7,
        None,
        // used by 014
        From1000To4999,
        From100To299,
        From10To99,
        From1To9,
        From300To999,
        From5000To14999,
        MoreThan15000,
        Other
    }
}

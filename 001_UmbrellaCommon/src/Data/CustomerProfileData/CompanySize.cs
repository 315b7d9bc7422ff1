namespace Umbrella.Common.Data.CustomerProfileData
{
    public enum CompanySize
    {
        /// <summary>
        /// Values start at 1; None comes after the last class and equals 8.
        /// </summary>
        SizeClass1 = 1,
        SizeClass2,
        SizeClass3,
        SizeClass4,
        SizeClass5,
        SizeClass6,
        SizeClass7,
        None,
    }
}

/*
 * Shared numeric limits and unit sizes used across the models.
 */
namespace Bralenix.Models
{
    public static class Consts
    {
        public const int MaxFileSize = 200;
        public const int MaxLicenseFileSize = 10;
        public const int MaxFileLineCount = 10000;
        public const int MaxFileLineLength = 255;
        /// <summary>
        /// 1024 × 1024 = 1048576 bytes.
        /// </summary>
        public const int MByte = 1048576;
        public const int MinPasswordLength = 8;
        public const int MinPinCodeLength = 5;
        public const int HoursOneDay = 24;
        public const int DaysOneMonth = 31;
        public const int MaxNumOfList = 255;
    }
}

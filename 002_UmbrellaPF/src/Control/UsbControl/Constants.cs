namespace Umbrella.PF.Control.UsbControl
{
    /// <summary>Values the USB discovery shares: the short timeout of a notify request (seconds) and the characters of a "KEY=\"VALUE\"" line.</summary>
    internal static class Constants
    {
        public const int DinquireTimeout = 5;
        public const char EqualChar = '=';
        public const string Quote = "\"";
    }
}

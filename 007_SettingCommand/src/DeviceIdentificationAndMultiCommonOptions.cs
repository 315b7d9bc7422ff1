/*
 * Requires a result file path on top of the profile checks of its base class.
 */
namespace SettingCommand
{
    public abstract class DeviceIdentificationAndMultiCommonOptions : DeviceIdentificationAndMultiExceptResultOptions, IMultiCommonOption
    {
        public string ResultFilePath { get; set; }

        public override (bool isValid, string message, AppLayerResult description) IsValid()
        {
            // This check runs before the base checks, so a missing result path is reported first
            // even when the profile is also missing.
            if (string.IsNullOrEmpty(this.ResultFilePath))
            {
                return (false, "You must specify a result file by --result.", AppLayerResult.InvalidParameter);
            }

            return base.IsValid();
        }
    }
}

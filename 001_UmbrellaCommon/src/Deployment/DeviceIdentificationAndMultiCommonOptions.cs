/*
 * Adds a mandatory result file path on top of the profile and delimiter validation of the base
 * class.
 */
namespace Umbrella.Common.Deployment
{
    /// <summary>
    /// Common interface options with MultiCommonOptions Interface.
    /// </summary>
    public abstract class DeviceIdentificationAndMultiCommonOptions : DeviceIdentificationAndMultiExceptResultOptions, IMultiCommonOption
    {
        public string? ResultFilePath { get; set; }

        /// <summary>
        /// A null or empty ResultFilePath is rejected before the base checks run. For example, with
        /// both --result and --profile missing, the result file error is the one returned.
        /// </summary>
        public override (bool result, string? message, AppLayerResult appLayerResult) IsValid()
        {
            // mandatory
            if (string.IsNullOrEmpty(ResultFilePath))
            {
                return (false, "You must specify a result file by --result.", AppLayerResult.InvalidParameter);
            }

            return base.IsValid();
        }
    }
}

/*
 * Turns a DeployOptions into the ApplyOptions, RetrieveOptions and ConvertOptions that
 * Control.Deploy takes. Apply receives every field. Retrieve receives only the wait time, port and
 * conversion settings. The port decides two things: the communication mode, which is
 * SecureConnection for every port, and ForceHttps, which is set only by the Https port. The
 * setting format becomes a pair of ForceNative and ForcePjl flags, and at most one of them is true
 * for any named format.
 */
using Umbrella.PF.BusinessLogic.Deploy;

namespace Umbrella.PF.Control.Deploy.Extensions
{
    public static class DeployOptionsExtensions
    {
        public static ApplyOptions ToApplyOptions(this DeployOptions options)
        {
            return new ApplyOptions
            {
                SkipValidate = options.SkipValidate,
                SkipVerify = options.SkipVerify,
                NoReboot = options.NoReboot,
                WaitMsec = options.WaitMsec,
                CommunicationMode = GetCommunicationMode(options.Port),
                ForceHttps = GetForceHttps(options.Port),
                ConvertOptions = ToConvertOptions(options.ConvertOptions),
            };
        }

        /// <summary>
        /// SkipValidate, SkipVerify and NoReboot are not copied, since RetrieveOptions is built
        /// without them.
        /// </summary>
        public static RetrieveOptions ToRetrieveOptions(this DeployOptions options)
        {
            return new RetrieveOptions
            {
                WaitMsec = options.WaitMsec,
                CommunicationMode = GetCommunicationMode(options.Port),
                ForceHttps = GetForceHttps(options.Port),
                ConvertOptions = ToConvertOptions(options.ConvertOptions),
            };
        }

        /// <summary>
        /// The port argument is not read, so Any, Https and Http all give the same mode.
        /// </summary>
        private static SettingCommunicationMode GetCommunicationMode(DeployOptions.CommunicationPort port)
        {
            // Control.Deploy cannot use Http
            return SettingCommunicationMode.SecureConnection;
        }

        private static bool GetForceHttps(DeployOptions.CommunicationPort port)
        {
            switch (port)
            {
                case DeployOptions.CommunicationPort.Any:
                    return false;
                case DeployOptions.CommunicationPort.Https:
                    return true;
                // Http, or any value outside the enum, takes whatever ForceHttps a freshly built
                // ApplyOptions holds by default.
                default:
                    return new ApplyOptions().ForceHttps;
            }
        }

        public static ConvertOptions ToConvertOptions(this DeployOptions.ConvertSettingOptions options)
        {

            // Json and Kmjson equal Native, so they land in the Native case and force native. The
            // default branch is reached only by a value outside the enum.
            bool GetForceNative(DeployOptions.ConvertSettingOptions.SettingFormat format)
            {
                switch (format)
                {
                    case DeployOptions.ConvertSettingOptions.SettingFormat.Any:
                        return false;
                    case DeployOptions.ConvertSettingOptions.SettingFormat.Native:
                        return true;
                    case DeployOptions.ConvertSettingOptions.SettingFormat.Pjl:
                        return false;
                    default:
                        return new ConvertOptions().ForceNative;
                }
            }

            bool GetForcePjl(DeployOptions.ConvertSettingOptions.SettingFormat format)
            {
                switch (format)
                {
                    case DeployOptions.ConvertSettingOptions.SettingFormat.Any:
                        return false;
                    case DeployOptions.ConvertSettingOptions.SettingFormat.Native:
                        return false;
                    case DeployOptions.ConvertSettingOptions.SettingFormat.Pjl:
                        return true;
                    default:
                        return new ConvertOptions().ForcePjl;
                }
            }

            // Each FileInfo becomes its full path string, or null when no file was given. Any
            // leaves both Force flags false; Pjl sets only ForcePjl.
            return new ConvertOptions
            {
                Schema = options.Schema?.FullName,
                PjlTable = options.PjlTable?.FullName,
                EnumTable = options.EnumTable?.FullName,
                ForceNative = GetForceNative(options.Format),
                ForcePjl = GetForcePjl(options.Format),
                IgnorePjlError = options.IgnorePjlConvertError,
            };
        }
    }
}

/*
 * Turns result enums into process exit codes.
 */
using Umbrella.Common.Data.Result;

namespace Umbrella.Common.Deployment
{
    public static class ExitCode
    {
        public static readonly int Success = 0;

        public static int ToExitCode(this AppLayerResult result)
        {
            return (int) result;
        }

        public static int ToExitCode(this CallbackResult result)
        {
            // A CallbackResult other than Success is offset by 80000, so a result whose integer is
            // 3 becomes 80003.
            if (result != Umbrella.Common.Data.Result.CallbackResult.Success)
                return 80000 + (int)result;
            return Success;
        }
    }
}

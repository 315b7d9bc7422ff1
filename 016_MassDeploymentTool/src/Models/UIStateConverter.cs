/*
 * Extension methods that map the deployment library's progress states and callback results onto
 * the tool's UIState and ResultType values. Each uses a switch or a conditional chain with a
 * catch-all default, so unlisted values fall into Processing, Finished or Error as shown.
 */
using Umbrella.Common.Data.Result;
using static Umbrella.PF.Control.Deploy.ApplyProgress;
using static Umbrella.PF.Control.Deploy.RetrieveProgress;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.Models
{
    public static class UIStateConverter
    {
        /// <summary>
        /// Only Finished counts as finished; every other apply state is shown as still processing.
        /// </summary>
        public static UIState ToUIState(this ApplyState state)
        {
            switch (state)
            {
                case ApplyState.Finished:
                    return UIState.Finished;
                default:
                    return UIState.Processing;
            }
        }

        /// <summary>
        /// Same rule as for apply states: only Finished counts as finished.
        /// </summary>
        public static UIState ToUIState(this RetrieveState state)
        {
            switch (state)
            {
                case RetrieveState.Finished:
                    return UIState.Finished;
                default:
                    return UIState.Processing;
            }
        }

        /// <summary>
        /// The reverse of the progress rule: only Warning keeps the entry processing, and every
        /// other result, including errors and cancellation, counts as finished.
        /// </summary>
        public static UIState ToUIState(this CallbackResult callbackResult)
        {
            switch (callbackResult)
            {
                case CallbackResult.Warning:
                    return UIState.Processing;
                default:
                    return UIState.Finished;
            }
        }

        /// <summary>
        /// Success maps to Done, and each listed error or warning maps to its own result; any other
        /// value becomes Error. For example, SafetyLockWarning gives DoneWithAttention here and
        /// Finished from ToUIState, while Warning gives DoneWithWarnings but stays Processing.
        /// </summary>
        public static ResultType ToResultType(this CallbackResult callbackResult)
        {
            switch (callbackResult)
            {
                case CallbackResult.Canceled:
                    return ResultType.Canceled;
                case CallbackResult.Warning:
                    return ResultType.DoneWithWarnings;
                case CallbackResult.SafetyLockWarning:
                    return ResultType.DoneWithAttention;
                case CallbackResult.AlreadyActivatedError:
                    return ResultType.AlreadyActivated;
                case CallbackResult.SolutionNotSupportedError:
                    return ResultType.SolutionNotSupported;
                case CallbackResult.SolutionNotSupportedOrAlreadyActivatedError:
                    return ResultType.SolutionNotSupportedOrAlreadyActivated;
                case CallbackResult.PartiallyCompleteError:
                    return ResultType.PartiallyComplete;
                case CallbackResult.Success:
                    return ResultType.Done;
                default:
                    return ResultType.Error;
            }
        }

        /// <summary>
        /// A read-back that is done counts as done; a cancelled one as cancelled; anything else as
        /// an error.
        /// </summary>
        public static ResultType ToResultType(this RetrieveResult.ResultType result)
            => result == RetrieveResult.ResultType.Done ? ResultType.Done
            : result == RetrieveResult.ResultType.Canceled ? ResultType.Canceled
            : ResultType.Error;
    }
}

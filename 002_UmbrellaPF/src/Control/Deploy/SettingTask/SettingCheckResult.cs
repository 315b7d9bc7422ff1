/*
 * Holds the outcome of a setting check: match, mismatch, failure or cancellation, with the
 * collected errors and the retrieve options used.
 */
using System.Collections.Generic;

namespace Umbrella.PF.Control.Deploy.SettingTask
{
	public class SettingCheckResult
	{
		public enum ResultType
		{
			Match,
			Unmatch,
			Error,
			Canceled
		}

		public ResultType Result { get; }
		public List<SettingErrorInfo> Errors { get; }
		public RetrieveOptions RequestedOptions { get; }

		public SettingCheckResult(SettingCheckResult.ResultType result, List<SettingErrorInfo> errors, RetrieveOptions options)
		{
			this.Result = result;
			this.Errors = errors;
			this.RequestedOptions = options;
		}
	}
}

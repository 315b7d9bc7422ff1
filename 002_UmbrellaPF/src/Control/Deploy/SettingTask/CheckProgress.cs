/*
 * Reports whether a device setting check has started or finished.
 */
namespace Umbrella.PF.Control.Deploy.SettingTask
{
	public class CheckProgress
	{
		public enum CheckState
		{
			Started,
			Finished
		}

		public CheckState State { get; }

		public CheckProgress(CheckProgress.CheckState state)
		{
			State = state;
		}
	}
}

/*
 * Runs setting retrieves for a list of device profiles as tasks and reports their progress and
 * results through events. Deploy options given at construction are the shared starting point for
 * every profile's retrieve options. CreateExecutionTask builds the options and a controller for
 * one profile and forwards its stage changes as RetrieveProcessing. CompleteExecutionTask ends the
 * session stored under the run's ID and writes the session record to the logger. It then raises
 * RetrieveProcessed with the finished task's result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.Data.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;

namespace Umbrella.PF.Control.Deploy
{
	public class SettingRetrieveCommander : SettingCommander
	{
		private readonly BusinessLogic.Deploy.DeployOptions _formatAndPortOptions;

		public event EventHandler<SettingRetrieveCommandProcessingEventArgs> RetrieveProcessing;
		public event EventHandler<SettingRetrieveCommandProcessedEventArgs> RetrieveProcessed;

		public SettingRetrieveCommander(BusinessLogic.Deploy.DeployOptions deployOptions = null)
		{
			// A null argument falls back to default deploy options, so every later
			// ToRetrieveOptions call has an object to read.
			this._formatAndPortOptions = deployOptions ?? new BusinessLogic.Deploy.DeployOptions();
		}

		public async Task Execute(List<SettingRetrieveProfile> profiles, CancellationToken cancelToken, string logFilePath)
		{
			// Copies the profiles into a list of the base type, because a
			// List<SettingRetrieveProfile> cannot be passed where a List<SettingProfile> is
			// required.
			List<SettingProfile> pList = new List<SettingProfile>(profiles.ToArray());
			await this.ExecuteAsTasks(pList, cancelToken, logFilePath).ConfigureAwait(continueOnCapturedContext: false);
		}

		protected override Task<object> CreateExecutionTask(SettingProfile profile, SettingLogger logger, CancellationToken cancelToken)
		{
			SettingRetrieveProfile srp = profile as SettingRetrieveProfile;
			// Each profile gets its own options object, built from the shared deploy options,
			// before its passwords, output path, logger and a new session recorder are filled in.
			RetrieveOptions options = this._formatAndPortOptions.ToRetrieveOptions();
			// Missing passwords become empty strings. If the profile is not a
			// SettingRetrieveProfile, srp is null and both passwords fall back to empty.
			options.SourcePackagePassword = srp?.SettingPassword ?? "";
			options.RetrievedPackagePassword = srp?.DeviceInformation.DevicePassword ?? "";
			options.OutputFile = srp?.OutputFile.FullName;
			options.Logger = logger;
			options.Recorder = new SettingLogger.SessionRecorder();
			// Replaces the random default ID with the profile's unique ID. CompleteExecutionTask
			// removes the session stored under this ID.
			options.RetrieveID = profile.UniqueID.ToString();
			SettingDebugger.Instance.RegisterDebuggerForDevice(profile.DeviceInformation);

			ISettingRetrieveController controller = this.CreateSettingRetrieveController(srp?.DeviceInformation, srp?.SettingFileData, options);
			return controller.Execute(delegate (RetrieveProgress progress)
			{
				RetrieveProgress.RetrieveState state = progress.State;
				// A state change is recorded and forwarded only when RetrieveProcessing has a
				// subscriber. With no subscriber, the state is not written to the recorder either.
				if (this.RetrieveProcessing != null)
				{
					options.Recorder.RecordLine(SettingLogger.LogLevel.Trace, profile.DeviceInformation.ToDeviceLabelForLog() + "State: " + state.ToString());
					SettingRetrieveCommandProcessingEventArgs e = new SettingRetrieveCommandProcessingEventArgs(state) { Profile = profile};
					this.RetrieveProcessing(this, e);
				}
			}, cancelToken);
		}

		protected override void CompleteExecutionTask(Tuple<SettingProfile, Task<object>> item)
		{
			// Result blocks if the task is still running, and rethrows a fault wrapped in an
			// AggregateException.
			object ic = item.Item2.Result;
			RetrieveResult sessionResult = ic as RetrieveResult;
			// Only a RetrieveResult gets session removal and logging. Any other object still
			// reaches RetrieveProcessed below.
			if (sessionResult != null)
			{
				PhoenixSessionManager.Instance.RemoveSessionObject(sessionResult.RequestedOptions.RetrieveID);
				sessionResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Information, "Result: " + sessionResult.Result.ToString());
				if (sessionResult.Result == RetrieveResult.ResultType.Error)
				{
					sessionResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error, "errors:");
					sessionResult.Errors.ForEach(delegate (SettingErrorInfo e)
					{
						sessionResult.RequestedOptions.Recorder.RecordLine(SettingLogger.LogLevel.Error, "  type: " + e.Type.ToString() + ", message: " + e.Message);
					});
				}
				// Each logger write is waited on before the next starts, so the device line is
				// written before the session record.
				sessionResult.RequestedOptions.Logger.WriteLineAsync(SettingLogger.LogLevel.Information, item.Item1.DeviceInformation.ToDeviceLabelForLog() + SettingUtils.MakeDeviceProfileString(item.Item1.DeviceInformation)).Wait();
				// The recorder's output level follows the outcome: Error for a failed run,
				// Information otherwise. That level is passed with the record written next.
				if (sessionResult.Result == RetrieveResult.ResultType.Error)
				{
					sessionResult.RequestedOptions.Recorder.OutputLevel = SettingLogger.LogLevel.Error;
				}
				else
				{
					sessionResult.RequestedOptions.Recorder.OutputLevel = SettingLogger.LogLevel.Information;
				}
				sessionResult.RequestedOptions.Logger.WriteObjectAsync(sessionResult.RequestedOptions.Recorder.OutputLevel, sessionResult.RequestedOptions.Recorder, item.Item1.DeviceInformation).Wait();
			}
			// Raised for every completed item, with the item's profile attached, whether or not
			// its result was a RetrieveResult.
			this.RetrieveProcessed?.Invoke(this, new SettingRetrieveCommandProcessedEventArgs(item.Item2.Result) {Profile = item.Item1});
		}

		/// <summary>
		/// Virtual, so a derived commander can return another ISettingRetrieveController
		/// implementation.
		/// </summary>
		protected virtual ISettingRetrieveController CreateSettingRetrieveController(DeviceProfile devProf, SettingFileData settingFileData, RetrieveOptions options)
		{
			return new SettingRetrieveControllerWrapper(devProf, settingFileData, options);
		}

		public class SettingRetrieveCommandProcessingEventArgs : SettingCommandEventArgs
		{
			/// <summary>
			/// Unboxes the stored state, so the state given to the constructor must be a
			/// RetrieveState or reading this property throws.
			/// </summary>
			public RetrieveProgress.RetrieveState State => (RetrieveProgress.RetrieveState)CommandState;

			public SettingRetrieveCommandProcessingEventArgs(object state)
				: base(state)
			{
			}
		}

		public class SettingRetrieveCommandProcessedEventArgs : SettingCommandEventArgs
		{
			/// <summary>
			/// Detail is null when the state is not a RetrieveResult, and reading Success then
			/// throws.
			/// </summary>
			public bool Success => Detail.Result == RetrieveResult.ResultType.Done ;

			public RetrieveResult Detail => CommandState as RetrieveResult;

			public SettingRetrieveCommandProcessedEventArgs(object state)
				: base(state)
			{
			}
		}

		protected interface ISettingRetrieveController
		{
			Task<object> Execute(Action<RetrieveProgress> callback, CancellationToken token);
		}
		/// <summary>
		/// Adapts SettingRetrieveController, whose Execute yields a RetrieveResult, to the
		/// interface's Task&lt;object&gt;.
		/// </summary>
		private class SettingRetrieveControllerWrapper : ISettingRetrieveController
		{
			private readonly SettingRetrieveController _controller;

			public SettingRetrieveControllerWrapper(DeviceProfile device, SettingFileData settingFileData, RetrieveOptions options)
			{
				this._controller = new SettingRetrieveController(device, settingFileData, options, false);
			}

			public async Task<object> Execute(Action<RetrieveProgress> callback, CancellationToken token)
			{
				return (object)(await this._controller.Execute(callback, token).ConfigureAwait(continueOnCapturedContext: false));
			}
		}

		/// <summary>
		/// Simulates a retrieve by stepping through all four states with pauses, without contacting
		/// a device.
		/// </summary>
		private class MockSettingRetrieveController : ISettingRetrieveController
		{
			private SettingProfile _profile;

			private readonly RetrieveOptions _options;

			private readonly int _randomWaitTime;

			public MockSettingRetrieveController(SettingProfile profile, RetrieveOptions options)
			{
				this._profile = profile;
				this._options = options;
				// A fixed seed of 500 gives every instance the same wait, a value from 100 to 999
				// milliseconds.
				this._randomWaitTime = new Random(500).Next(100, 1000);
			}

			/// <summary>
			/// The run takes three waits. Cancellation is checked only before each delay, so a
			/// cancel that arrives during the last wait still ends with Finished and Done.
			/// </summary>
			public async Task<object> Execute(Action<RetrieveProgress> stateCallback, CancellationToken token)
			{
				try
				{
					stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Started));
					await WaitExecution(this._randomWaitTime, token);
					stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Converting));
					await WaitExecution(this._randomWaitTime, token);
					stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Retrieving));
					await WaitExecution(this._randomWaitTime, token);
					stateCallback(new RetrieveProgress(RetrieveProgress.RetrieveState.Finished));
					return new RetrieveResult(null, new SettingData(), RetrieveResult.ResultType.Done, null, _options);
				}
				catch (OperationCanceledException)
				{
					return new RetrieveResult(null, null, RetrieveResult.ResultType.Canceled, new List<SettingErrorInfo>(), _options);
				}
				catch (Exception)
				{
					// Any other exception is also reported as Canceled, with an empty error list.
					return new RetrieveResult(null, null, RetrieveResult.ResultType.Canceled, new List<SettingErrorInfo>(), _options);
				}
			}

			private async static Task WaitExecution(int waitTime, CancellationToken token)
			{
				// Cancellation is checked before the wait, because Task.Delay is not given the
				// token.
				token.ThrowIfCancellationRequested();
				await Task.Delay(waitTime).ConfigureAwait(continueOnCapturedContext: false);
			}
		}
	}
}

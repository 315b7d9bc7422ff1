/*
 * Checks whether a device's current settings match a setting file. It retrieves the device's
 * settings into a newly named package, then reads the expected file with the setting password and
 * the retrieved package with the device package password. SettingComparator compares the two. The
 * outcome is stored in Result once the task completes, and the callback reports only Started and
 * Finished. CreateApplySettingTask builds an apply task for the same device and setting file.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Umbrella.Common.Data.Deploy;

namespace Umbrella.PF.Control.Deploy.SettingTask
{
	public class SettingCheckTask : SettingTask
	{
		private readonly SettingFileData _comparisonSourceSettingFileData;
		private readonly string _settingFilePassword;
		private readonly Action<CheckProgress> _stateCallback;

		public SettingCheckResult Result { get; private set; }
		public RetrieveOptions RetrieveOptions { get; }

		public SettingCheckTask(DeviceProfile device, SettingFileData comparisonSourceSettingFileData, RetrieveOptions options, Action<CheckProgress> stateCallback, string settingFilePassword = null)
			: base(device)
		{
			this.TargetDevice = device;
			this._comparisonSourceSettingFileData = comparisonSourceSettingFileData;
			this.RetrieveOptions = options;
			// Overwrites any OutputFile the caller set, and changes the options object passed in.
			// The new name is "retrieved_", 32 hex digits from a new GUID, then ".edpk", so each
			// check writes its own package.
			this.RetrieveOptions.OutputFile = "retrieved_" + Guid.NewGuid().ToString("N") + ".edpk";

			this._stateCallback = stateCallback;
			this._settingFilePassword = settingFilePassword;
		}

		protected override Task CreateAwaitableTaskImplementationAsync(CancellationToken token)
			=> Task.Run<SettingCheckResult>(async () =>
			{
				SettingData expectedSettingData = new SettingData();
				await this.WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"**** Start Checking Device Settings ****").ConfigureAwait(false);
				List<SettingErrorInfo> errList = new List<SettingErrorInfo>();
				try
				{
					try
					{
						// Finished is reported in the finally block, so it follows on every return
						// path, including a failure in this callback itself.
						this._stateCallback.Invoke(new CheckProgress(CheckProgress.CheckState.Started));
						SettingRetrieveController controller = new SettingRetrieveController(this.TargetDevice, this._comparisonSourceSettingFileData, this.RetrieveOptions, false);
						// Retrieve stages are only logged at Debug level; the callback given to
						// this task hears nothing of them.
						RetrieveResult retResult = await controller.Execute(async (progress) => { await this.WriteDebugLogAsync( SettingLogger.LogLevel.Debug, TargetDevice.ToDeviceLabelForLog() + $"[SettingCheck] Retrieve State: {progress.State.ToString()}").ConfigureAwait(false); }, token).ConfigureAwait(false);
						// The retrieve's errors are gathered first. Any error carried by a Done
						// retrieve therefore also makes the check return Error below.
						errList.AddRange(retResult.Errors);

						RetrieveResult.ResultType result = retResult.Result;
						switch (result)
						{
							case RetrieveResult.ResultType.Done:
								List<SettingErrorInfo> errReadList = new List<SettingErrorInfo>();
								// The expected file is read only after a successful retrieve.
								// Errors from the retrieve or from this read end the check with
								// Error before anything is compared.
								expectedSettingData.SetFileData(this._comparisonSourceSettingFileData, ref errReadList, this._settingFilePassword);
								errList.AddRange(errReadList);

								if (errList.Count != 0)
								{
									return new SettingCheckResult(SettingCheckResult.ResultType.Error, errList, RetrieveOptions);
								}

								SettingData actualDevSettingData = new SettingData();
								List<SettingErrorInfo> errRetrievedList = new List<SettingErrorInfo>();
								// Opens the package the retrieve wrote at the generated OutputFile
								// path, read with the device's retrieved-package password.
								SettingFileData retrievedFileData = new SettingFileData(new FileInfo(retResult.RequestedOptions.OutputFile), null, null);
								actualDevSettingData.SetFileData(retrievedFileData, ref errRetrievedList, this.RetrieveOptions.RetrievedPackagePassword);

								errList.AddRange(errRetrievedList);

								if (errList.Count != 0)
								{
									return new SettingCheckResult(SettingCheckResult.ResultType.Error, errList, RetrieveOptions);
								}

								// Uses a PJL table loaded from new default ConvertOptions.
								// Comparison findings are appended to errList, and the
								// ComparisonError entries among them are logged on a mismatch.
								var compRet = SettingComparator.CompareSettings(
									expectedSettingData.Settings,
									actualDevSettingData.Settings,
									SettingPjlConvertHelper.LoadPjlTable(new ConvertOptions()),
									ref errList,
									null
								);

								if (compRet.AreIdentical)
								{
									await this.WriteDebugLogAsync(SettingLogger.LogLevel.Debug, this.TargetDevice.ToDeviceLabelForLog() + $"[SettingCheck] Match.").ConfigureAwait(false);
								}
								else
								{
									await this.WriteDebugLogAsync(SettingLogger.LogLevel.Debug, this.TargetDevice.ToDeviceLabelForLog() + $"[SettingCheck] Unmatch.").ConfigureAwait(false);
									foreach(var err in errList.Where(err => err.Type == SettingErrorInfo.ErrorType.ComparisonError))
									{
										await this.WriteDebugLogAsync(SettingLogger.LogLevel.Debug, $"[SettingCheck] Error : Type = {err.Type}, Message = {err.Message}").ConfigureAwait(false);
									}
								}

								return new SettingCheckResult(compRet.AreIdentical ? SettingCheckResult.ResultType.Match : SettingCheckResult.ResultType.Unmatch, errList, RetrieveOptions);
							// Error and Canceled retrieves skip reading and comparing, and pass on
							// only the retrieve's errors.
							case RetrieveResult.ResultType.Error:
								return new SettingCheckResult(SettingCheckResult.ResultType.Error, errList, RetrieveOptions);
							case RetrieveResult.ResultType.Canceled:
								return new SettingCheckResult(SettingCheckResult.ResultType.Canceled, errList, RetrieveOptions);
							// Covers any other enum value by adding an Other error and returning
							// Error.
							default:
								errList.Add(new SettingErrorInfo(SettingErrorInfo.ErrorType.Other, "Default"));
								return new SettingCheckResult(SettingCheckResult.ResultType.Error, errList, RetrieveOptions);
						}
					}
					catch
					{
						return new SettingCheckResult(SettingCheckResult.ResultType.Error, errList, RetrieveOptions);
					}
				}
				finally
				{
					this._stateCallback.Invoke(new CheckProgress(CheckProgress.CheckState.Finished));
					await this.WriteDebugLogAsync(SettingLogger.LogLevel.Information, $"**** End Checking Device Settings ****").ConfigureAwait(false);
				}
			}).ContinueWith(e => this.Result = e.Result, TaskScheduler.Default);


		/// <summary>
		/// Builds an apply for the same device and setting file that this check compared against,
		/// using the caller's apply options and progress callback.
		/// </summary>
		public ApplySettingTask CreateApplySettingTask(ApplyOptions applyOptions, Action<ApplyProgress> applyProgress)
			=> new ApplySettingTask(this.TargetDevice, this._comparisonSourceSettingFileData, applyOptions, applyProgress, false);
	}
}

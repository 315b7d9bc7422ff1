/*
 * Runs a certificate job of the given type against devices, choosing one of two paths by whether
 * the options specify a profile. The profile path builds profiles with McertProfileManager,
 * validates them, prepares a result file from the profile headers, then runs McertManager over
 * every profile and turns its HasError flag into an exit code. The device path checks the
 * password, target and settings file, finds one device, may replace its password from a DeployKey,
 * and runs the control-layer CertJob on that single device. Failures along the way log a message
 * and return an ExitCode built from an AppLayerResult or CallbackResult.
 */
using Umbrella.Common.Data.Result;
using System.Collections.Generic;
using System.Linq;
using Umbrella.PF.BusinessLogic.Deploy.Mapply;
using Umbrella.Common.Deployment;

namespace SettingCommand
{
	class CertJob
	{
		internal static int Execute(CertJobGroupCommandOptions option, CertJobType certJobType)
		{
			if (option.IsSpecifyingProfile())
			{
				Program.ExitIfInvalidOption(option);

				McertProfileManager createProfileManager;

				try
				{
					createProfileManager = new McertProfileManager(
						option,
						CsvDelims.ConvertSubOptionValueToCsvDelimiter(option.CsvDelimiter)
						);
				}
				catch (System.Security.Cryptography.CryptographicException)
				{
					// A CryptographicException while building the manager is reported as a profile
					// decryption failure, apart from any other exception.
					return ExitCode.ToExitCode(AppLayerResult.FailedToDecryptProfile);
				}
				catch (System.Exception e)
				{
					Program.logger.WriteLine($"Failed to initialize profile manager: {e.Message}", true);

					return ExitCode.ToExitCode(AppLayerResult.FailedToCreateProfiles);
				}

				var (isValid, message) = createProfileManager.IsValidProfile(option);
				if (!isValid)
				{
					Program.logger.WriteLine(message, true);
					return ExitCode.ToExitCode(AppLayerResult.FailedToCreateProfiles);
				}

				// A null profile list marks failure; the error message may itself be null, so a
				// default text is logged.
				var (commonProfiles, createProfileErrorMessage) = createProfileManager.CreateProfiles(false);
				if (commonProfiles == null)
				{
					Program.logger.WriteLine(createProfileErrorMessage ?? "Failed to create profiles", true);
					return ExitCode.ToExitCode(AppLayerResult.FailedToCreateProfiles);
				}

				var certProfiles = commonProfiles
						.Select(p => p as McertProfile)
						.ToList();

				bool hasError;
				using (var manager = new McertManager())
				{
					// The result file is prepared before any job runs, so a write failure stops
					// the command before devices are touched.
					var (success, messages) = manager.PrepareResultFile(option, createProfileManager.GetProfileHeaders());
					if (!success)
					{
						messages.ForEach(m => Program.logger.WriteLine(m, true));
						return ExitCode.ToExitCode(AppLayerResult.FailedToWriteFile);
					}

					manager.ExecuteAsync(certProfiles, certJobType, option.UseIpv6).GetAwaiter().GetResult();
					// HasError is read inside the using block, before the manager is disposed.
					hasError = manager.HasError;
				}

				Program.logger.WriteLine($"Result: {(hasError ? "Error" : "Done")}", true);

				return ExitCode.ToExitCode(hasError ? AppLayerResult.FailedToExecuteInternalApp : AppLayerResult.OK);
			}
			else
			{
				Program.ExitIfOptionValueMissing(option.Password, "--password");

				new (System.Func<bool> validate, string message)[]
				{
					(option.IsSpecifyingTargetDevice, "You must specify a target device or profile."),
					(option.IsSpecifyingSettingFile, "You must specify a settings file."),
				}
				.ToList()
				.ForEach(x =>
				{
					Program.VerifyOptionsAndExitIfNotEnough(x);
				});

				if (!System.IO.File.Exists(option.FilePath))
				{
					System.Console.WriteLine(Resources.Resources.SPECIFIED_FILE_DOES_NOT_EXIST);
					return ExitCode.ToExitCode(CallbackResult.InvalidSettingData);
				}
				
				DeployKey deployKey = DeployKey.Open(option);

				using (System.Threading.CancellationTokenSource cancellationTokenSource = new System.Threading.CancellationTokenSource())
				{
					var (deviceData, autoDetected) = Program.SearchDeviceAndExitIfFailed(option, Program.configuration);

					// When a deploy key was opened, its device password replaces the one found by
					// the search.
					if(deployKey != null)
					{
						deviceData.DevicePassword = deployKey.DevicePassword;
					}

					var deviceDataList = new List<System.Collections.Generic.KeyValuePair<Umbrella.Common.Data.Device.DeviceData, string>>()
					{
						new System.Collections.Generic.KeyValuePair<Umbrella.Common.Data.Device.DeviceData, string>(deviceData, option.FilePath)
					};

					var snmpConfig = Program.configuration.SectionSnmp.ConvertToSnmpConfig();

					var task = new Umbrella.PF.Control.CertJob.CertJob().CertJobAsync(
						umbrellaCallbackResult => Program.logger.WriteLine($"State: {Umbrella.PF.Control.CertJob.CertJob.ConvertCertJobResultToResultDetail(umbrellaCallbackResult.Result)}", true)
						, deviceDataList
						, snmpConfig
						, cancellationTokenSource.Token
						, certJobType
						, autoDetected
						, option.UseIpv6);

					// The list holds one device, so only the first result is used; its second item
					// is passed on only when the callback result is not Success.
					Program.PostProcess(task.Result[0].Item1, task.Result[0].Item1.Result == CallbackResult.Success ? null : task.Result[0].Item2);

					if(certJobType == CertJobType.IssueSignedCertificate)
					{
						// For signed certificate issuing, the second item of the result is also
						// written to the log.
						Program.logger.WriteLine($"  {task.Result[0].Item2}", true);
					}
				}

				return 0;
			}
		}
	}
}

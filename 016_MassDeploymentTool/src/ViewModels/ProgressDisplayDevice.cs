/*
 * Represents one device's row during a setting operation. It holds the SettingProfile, the UI
 * state, the result type and an optional result description, and derives a status message from the
 * last three. The constructor combines those three properties so that any change re-runs
 * GetStatusMessage. That method reads the properties' current values rather than the combined
 * arguments, which carry the same values.
 */
using MassDeploymentTool.Extensions;
using MassDeploymentTool.Models;
using MassDeploymentTool.Properties;
using Reactive.Bindings;
using System;
using System.Reactive.Linq;
using Umbrella.Common.Data.Result;
using Umbrella.PF.Control.Deploy;

namespace MassDeploymentTool.ViewModels
{
	public class ProgressDisplayDevice : IDisposable
	{
		private readonly string NotApplicable = string.Empty;

		public SettingProfile SettingProfile { get; }

		public string NodeName
		{
			get
			{
				// USB connections show NotApplicable, IP connections show the interface's node
				// name, and any other type returns null.
				switch (this.SettingProfile.DeviceInformation.Interface.Connection)
				{
					case DeviceInterface.ConnectionType.USB:
						return this.NotApplicable;
					case DeviceInterface.ConnectionType.IP:
						return this.SettingProfile.DeviceInformation.Interface.NodeName;
					default:
						return null;
				}
			}
		}

		public string ModelName => this.SettingProfile.DeviceInformation.ModelName;

		public ReactiveProperty<MassDeploymentTool.Models.UIState> State { get; } = new ReactiveProperty<Models.UIState>();
		/// <summary>
		/// Starts as Canceled, so a row whose state reaches Finished without a result being set
		/// reports cancellation.
		/// </summary>
		public ReactiveProperty<MassDeploymentTool.Models.ResultType> ResultType { get; } = new ReactiveProperty<Models.ResultType>(Models.ResultType.Canceled);
		public ReactiveProperty<string> StatusMessage { get; } = new ReactiveProperty<string>();

		public ReactiveProperty<CallbackResult?> ResultDescription { get; } = new ReactiveProperty<CallbackResult?>();

		public ProgressDisplayDevice(SettingProfile profile, string working = "")
		{
			this.SettingProfile = profile;
			// Replaces the initializer's StatusMessage with a property derived from the three
			// sources. Each ReactiveProperty pushes its current value on subscription, so the
			// message is set immediately from the initial state.
			this.StatusMessage = this.State
				.CombineLatest(this.ResultType, this.ResultDescription,
					(state, result, description) =>
					{
						// The working text captured from the constructor is shown while
						// processing; when it is null or empty, the default working text is used
						// instead.
						return this.GetStatusMessage(working);
					}).ToReactiveProperty();
		}

		private string GetStatusMessage(string working)
		{
			// States other than Waiting, Processing and Finished, and Finished results not matched
			// below, fall through to the waiting text.
			switch (this.State.Value)
			{
				case UIState.Waiting:
					return Resources.APPLY_SETTING_APPLYING_STATUS_WAITING;
				case UIState.Processing:
					return string.IsNullOrEmpty(working) ? Resources.ANY_SETTING_APPLYING_STATUS_WORKING : working;
				case UIState.Finished:
					switch (this.ResultType.Value)
					{
						case Models.ResultType.Canceled:
							return Resources.APPLY_SETTING_APPLYING_STATUS_CANCELED;
						case Models.ResultType.Done:
							return Resources.APPLY_SETTING_APPLYING_STATUS_COMPLETED;
						case Models.ResultType.DoneWithAttention:
							return Resources.Common_DeviceResult_Error_AlreadySet;
						case Models.ResultType.AlreadyActivated:
							return Resources.Common_DeviceResult_Info_Activated;
						case Models.ResultType.SolutionNotSupported:
							return Resources.Common_DeviceResult_Error_SolutionUnsupported;
						case Models.ResultType.SolutionNotSupportedOrAlreadyActivated:
							return Resources.Common_DeviceResult_Error_SolutionUnsupportedOrActivated;
						case Models.ResultType.PartiallyComplete:
							return Resources.Common_DeviceResult_Info_PartiallyComplete;
						case Models.ResultType.DoneWithWarnings:
						case Models.ResultType.Error:
							// Example: Finished with Error and no description gives the generic
							// error text; with a description, that description's message is shown
							// instead. DoneWithWarnings takes the same path.
							if (this.ResultDescription.Value.HasValue)
							{
								return this.ResultDescriptionToTransConverter();
							}
							return Resources.APPLY_SETTING_APPLYING_STATUS_ERROR;
						default:
							break;
					}
					break;
			}
			return Resources.APPLY_SETTING_APPLYING_STATUS_WAITING;
		}

		private string ResultDescriptionToTransConverter()
		{
			// Only line-feed characters are removed; any carriage returns stay in the text.
			return this.ResultDescription.Value.GetMessage().Replace("\n", "");
		}

		#region IDisposable Support

		private bool disposedValue = false; // To detect redundant calls

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// Disposes the derived StatusMessage along with its three sources.
					this.State.Dispose();
					this.ResultType.Dispose();
					this.StatusMessage.Dispose();
					this.ResultDescription.Dispose();
				}

				disposedValue = true;
			}
		}

		// This code added to correctly implement the disposable pattern.
		public void Dispose()
		{
			// Do not change this code. Put cleanup code in Dispose(bool disposing) above.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}

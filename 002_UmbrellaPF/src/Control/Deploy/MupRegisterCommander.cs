/*
 * Runs MUP registration for a list of setting profiles on top of SettingCommander, which calls
 * CreateExecutionTask to start work for a profile and CompleteExecutionTask when that work is
 * done. For each profile, a controller is built from the profile's device, setting file data and
 * password, and its unique ID serves as the session ID. Each progress state is forwarded as a
 * Processing event. On completion, the session object is removed from PhoenixSessionManager and a
 * Processed event carries the result. A private interface and wrapper put MupRegisterController
 * behind a single Execute method that returns Task<object>.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Deploy;

namespace Umbrella.PF.Control.Deploy
{
  public class MupRegisterCommander : SettingCommander
  {
    public event EventHandler<MupRegisterCommandProcessingEventArgs> Processing;
    public event EventHandler<MupRegisterCommandProcessedEventArgs> Processed;

    /// <summary>
    /// ConfigureAwait(false) lets the continuation resume without returning to the caller's
    /// synchronization context.
    /// </summary>
    public async Task Execute(List<SettingProfile> profiles, CancellationToken cancelToken, string logFilePath)
    {
      await ExecuteAsTasks(profiles, cancelToken, logFilePath).ConfigureAwait(false);
    }

    protected override Task<object> CreateExecutionTask(SettingProfile profile, SettingLogger logger, CancellationToken cancelToken)
    {
      // If profile is null, the null-conditional chain leaves both the password and the session ID
      // null, because the ToString call is skipped as well.
      var options = new MupRegisterOptions()
      {
        SourcePackagePassword = profile?.SettingPassword,
        PhoenixSessionId = profile?.UniqueID.ToString()
      };

      // The debugger is registered for the device before the controller starts, so it is in place
      // for the whole run.
      SettingDebugger.Instance.RegisterDebuggerForDevice(profile?.DeviceInformation);

      // The callback runs for each progress report and raises Processing with the reported state
      // and the profile it belongs to.
      return CreateMupRegisterController(profile?.DeviceInformation, profile?.SettingFileData, options).Execute((progress) =>
      {
        var state = progress.State;

        Processing?.Invoke(this, new MupRegisterCommandProcessingEventArgs(state) { Profile = profile });
      }, cancelToken);
    }

    protected override void CompleteExecutionTask(Tuple<SettingProfile, Task<object>> item)
    {
      // Reading Result blocks until the task finishes, and a faulted task rethrows its error
      // wrapped in an AggregateException.
      MupRegisterResult state = item.Item2.Result as MupRegisterResult;
      // The as-cast yields null for any result that is not a MupRegisterResult; session removal is
      // then skipped, but Processed is still raised.
      if (state != null)
      {
        PhoenixSessionManager.Instance.RemoveSessionObject(state.RequestedOptions.PhoenixSessionId);
      }
      Processed?.Invoke(this, new MupRegisterCommandProcessedEventArgs(item.Item2.Result) { Profile = item.Item1 });
    }

    private IMupRegisterController CreateMupRegisterController(DeviceProfile devProf, SettingFileData settingFileData, MupRegisterOptions options)
    {
      return new MupRegisterControllerWrapper(devProf, settingFileData, options);
    }

    /// <summary>
    /// Provides data for <see cref="MupRegisterCommander.Processing"/> event
    /// </summary>
    public class MupRegisterCommandProcessingEventArgs : SettingCommandEventArgs
    {
      /// <summary>
      /// Get the state of processing be in
      /// </summary>
      public MupRegisterProgress.MupRegisterState State => (MupRegisterProgress.MupRegisterState)this.CommandState;

      /// <summary>
      /// Create instance of MupRegisterCommandProcessingEventArgs
      /// </summary>
      /// <param name="state">The state of processing be in</param>
      public MupRegisterCommandProcessingEventArgs(object state) : base(state)
      {
      }
    }

    /// <summary>
    /// Provides data for <see cref="MupRegisterCommander.Processed"/> event
    /// </summary>
    public class MupRegisterCommandProcessedEventArgs : SettingCommandEventArgs
    {
      /// <summary>
      /// Gets whether processing completed successfully
      /// </summary>
      public bool Success => this.Detail.Result == CallbackResult.Success;

      /// <summary>
      /// Gets the detail of processing result
      /// </summary>
      public MupRegisterResult Detail => this.CommandState as MupRegisterResult;

      /// <summary>
      /// Create instance of <see cref="MupRegisterCommander.MupRegisterCommandProcessedEventArgs"/>
      /// </summary>
      /// <param name="state">processing result</param>
      public MupRegisterCommandProcessedEventArgs(object state) : base(state)
      {
      }
    }

    #region MupRegisterControllerWrapper

    /// <summary>
    /// Exposes the controller only through an Execute method that returns Task&lt;object&gt;, which
    /// matches the task type the base class works with.
    /// </summary>
    private interface IMupRegisterController
    {
      Task<object> Execute(Action<MupRegisterProgress> callback, CancellationToken token);
    }

    private class MupRegisterControllerWrapper : IMupRegisterController
    {
      private readonly MupRegisterController _controller;

      public MupRegisterControllerWrapper(DeviceProfile device, SettingFileData settingFileData, MupRegisterOptions options)
      {
        _controller = new MupRegisterController(device, settingFileData, options);
      }

      public async Task<object> Execute(Action<MupRegisterProgress> callback, CancellationToken token)
      {
        // Awaiting the controller's typed task and returning its value converts the result into
        // the Task<object> the interface requires.
        return await _controller.ExecuteAsync(callback, token).ConfigureAwait(false);
      }
    }
    #endregion
  }
}

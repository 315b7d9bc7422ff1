using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reactive.Concurrency;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using System.Threading.Tasks;
using MassDeploymentTool.Models;
using MassDeploymentTool.ViewModels;
using Reactive.Bindings;
using Umbrella.Common.Data.Device;
using Umbrella.PF.Control.Deploy;
using Umbrella.PF.Control.Deploy.Extensions;
using Xunit;

namespace MassDeploymentTool.Tests
{
    /// <summary>The BRAdmin dependency dialog's OK, the refresh window's end and the session log's end, without windows.</summary>
    public class DialogAndSessionLogTests
    {
        [Fact]
        public void DependencyOff_OkStaysEnabledWhenThePasswordIsCleared()
        {
            // Reactive properties update synchronously, so CanExecute sees the last assignment
            // without a dispatcher.
            ReactivePropertyScheduler.SetDefault(ImmediateScheduler.Instance);
            try
            {
                var dialog = new BraleNixDependencySettingDialogViewModel((_, __) => { }, true);

                dialog.BraleNixDependencySettingVM.IsBraleNixDependency.Value = false;
                dialog.BraleNixDependencySettingVM.Password.Value = "a";
                // Setting and then clearing the password makes the value really change, so
                // validation runs on an empty password rather than on the initial one.
                dialog.BraleNixDependencySettingVM.Password.Value = "";

                Assert.True(dialog.OKCommand.CanExecute());
            }
            finally { ReactivePropertyScheduler.SetDefaultSchedulerFactory(null); }
        }

        /// <summary>The UI thread's queue: what the view model posts waits here until the test runs it.</summary>
        private class UiQueue : SynchronizationContext
        {
            public readonly BlockingCollection<Action> Posted = new BlockingCollection<Action>();

            /// <summary>
            /// Only Post is queued. Send still runs inline through the base class.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => Posted.Add(() => d(state));
        }

        [Fact]
        public void RefreshThatFails_ClosesTheWindow()
        {
            ReactivePropertyScheduler.SetDefault(ImmediateScheduler.Instance);
            var ui = new UiQueue();
            // The context is set before the view model is built, so anything it captures or posts
            // goes to this queue.
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                var device = new DeviceData { ModelName = "Brother MFC-STANDIN", CommunicationType = CommunicationType.Network, Ip = "127.0.0.108" };
                var row = new SettingProfileDispObj(new SettingProfile { DeviceInformation = device.ToDeviceProfile() });
                var closed = false;
                var window = new RenewSettingDispWindowViewModel(new[] { row }, (p, c) => throw new InvalidOperationException("refresh failed"));
                window.CloseWindow.Subscribe(() => closed = true);

                // Waits up to ten seconds for a post. A failure here means nothing reached the UI
                // context at all.
                Assert.True(ui.Posted.TryTake(out var onUiThread, 10000));
                // Running the callback on the test thread takes the place of the UI thread's
                // message loop.
                onUiThread();

                Assert.True(closed);
            }
            finally
            {
                // Both globals are reset so that later tests in the same process don't inherit the
                // queue or the immediate scheduler.
                SynchronizationContext.SetSynchronizationContext(null);
                ReactivePropertyScheduler.SetDefaultSchedulerFactory(null);
            }
        }

        [Fact]
        public void LogFolderRemovedDuringARun_StopStillReturns()
        {
            // LogManager names its log after the entry assembly, which the test domain lacks (as in
            // PasswordModeProgressTests, an empty program is run in it first).
            if (Assembly.GetEntryAssembly() == null)
            {
                var name = "entry-" + Guid.NewGuid().ToString("N");
                var entry = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, Path.GetTempPath());
                var program = entry.DefineDynamicModule(name, name + ".exe").DefineType("Program");
                var main = program.DefineMethod("Main", MethodAttributes.Static | MethodAttributes.Public);
                main.GetILGenerator().Emit(OpCodes.Ret);
                program.CreateType();
                entry.SetEntryPoint(main);
                entry.Save(name + ".exe");
                // Running the saved program through ExecuteAssembly gives the domain the entry
                // assembly, so later tests skip this block.
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(Path.GetTempPath(), name + ".exe"));
            }
            var log = LogManager.Instance;
            log.StartAppLog("Password", "Gone");
            // Deleting the whole folder after the log has started is the removal during a run.
            Directory.Delete(log.OutputDirectoryPath, true);
            try
            {
                // Running the stop on another task with a ten-second limit turns a hang into a
                // failed assertion instead of a stuck run.
                Assert.True(Task.Run(() => log.StopAppLog()).Wait(10000));
            }
            finally { Directory.CreateDirectory(log.OutputDirectoryPath); }
        }
    }
}

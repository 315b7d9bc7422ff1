/*
 * Provides async wrappers that run the synchronous BFirstSendManager send routines on a
 * thread-pool thread. Any exception is caught and only its message is logged at debug level.
 * Because of this, the returned task always completes successfully and callers cannot observe a
 * failed send.
 */
using System;
using System.Threading.Tasks;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.DataService.BFirstManager;

namespace Umbrella.DataService.BFirstManager
{
    /// <summary>
    /// BFirst 使用情報送信に関するシナリオクラス
    /// </summary>
    public static class BFirstSendScenario
    {
        /// <summary>
        /// BFirst使用状況先を送信
        /// </summary>
        /// <param name="dbPath">DBパス</param>
        public static async Task SendUsageApplicationDataToBFirstAsync(string dbPath)
        {
            try
            {
                // Task.Run keeps the blocking send off the caller's thread, and
                // ConfigureAwait(false) avoids resuming on a captured context.
                await Task.Run(() => 
                {
                    BFirstSendManager.SendUsageApplicationDataToBFirst(dbPath);
                }).ConfigureAwait(false);
            }
            catch (Exception erre)
            {
                // The exception is swallowed here, so the awaiting caller sees success.
                Logger.Debug(LogCategory.BFirstSendManager, "SendUsageApplicationData Failed : " + erre.Message);
            }
        }

        /// <summary>
        /// Sends the task log data to b first.
        /// </summary>
        /// <param name="dbPath">The database path.</param>
        /// <param name="spanDay">The span day.</param>
        public static async Task SendTaskLogDataToBFirstAsync(string dbPath, int spanDay)
        {
            try
            {
                await Task.Run(() =>
                {
                    // spanDay is passed through unchanged, and failures are logged and swallowed
                    // as above.
                    BFirstSendManager.SendTaskLogDataToBFirst(dbPath, spanDay);
                }).ConfigureAwait(false);
            }
            catch (Exception erre)
            {
                Logger.Debug(LogCategory.BFirstSendManager, "SendTaskLogDataTo Failed : " + erre.Message);
            }
        }
    }
}

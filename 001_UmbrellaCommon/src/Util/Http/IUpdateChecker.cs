using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Umbrella.Common.Data.Update.Application;
using Umbrella.Common.Data.Update.Device;

namespace Umbrella.Common.Util.Http
{
    /// <summary>
    /// 機器のアップデートチェックインターフェース
    /// </summary>
    public interface IUpdateChecker
    {
        /// <summary>
        /// ファームウェアのアップデートの確認を行う
        /// </summary>
        /// <param name="device">アップデートを確認する機器情報</param>
        /// <param name="inspectMode">検証モード</param>
        /// <param name="token">キャンセルトークン</param>
        /// <returns>アップデートリストのタスク</returns>
        Task<IList<KeyValuePair<Firmware, UpdateInformation>>> CheckUpdateAsync(
            DeviceInformation device,
            InspectMode inspectMode = InspectMode.Off,
            CancellationToken? token = null);

        /// <summary>
        /// アプリケーションのアップデート確認を行う
        /// </summary>
        /// <param name="appli">アップデートするアプリケーション情報</param>
        /// <param name="inspectMode">検証モード</param>
        /// <param name="token">キャンセルトークン</param>
        /// <returns>アップデート情報のタスク</returns>
        Task<(bool isOtherApp, UpdateInformation updateInformation)> CheckUpdateAsync(
            ApplicationsInformation appli,
            InspectMode inspectMode = InspectMode.Off,
            CancellationToken? token = null);
    }
}

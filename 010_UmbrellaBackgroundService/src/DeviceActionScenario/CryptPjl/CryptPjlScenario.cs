/*
 * Forwards device data and settings to the business-logic SetCryptPjlData call and relays each
 * per-device result that it reports through a callback. The callback appends the result to the
 * caller's resultList under a local lock. It then writes a scenario-is-running command as JSON to
 * the named pipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Umbrella.Common.ApplicationCommunication.Command;
using Umbrella.Common.ApplicationCommunication.NamedPipe;
using Umbrella.Common.Data.Device;
using Umbrella.Common.Data.Result;
using Umbrella.Common.Data.Snmp;
using Umbrella.Common.Log;

namespace Umbrella.BackgroundService.DeviceActionScenario.CryptPjl
{
    class CryptPjlScenario
    {
        /// <summary>
        /// bUseNodeName, connectionMax and cancelToken are only passed on to SetCryptPjlData.
        /// scenarioId may be null and goes unchanged into every running command.
        /// </summary>
        public static async Task<List<UmbrellaCallbackResult>> SetCryptPjlDataAsync(
            IEnumerable<DeviceData> deviceDataList,
            string cryptPjlDataPath,
            string providerId,
            string devicePassword,
            SnmpConfig config,
            List<UmbrellaCallbackResult> resultList,
            CancellationToken cancelToken,
            NamedPipeServerManager pipe,
            long? scenarioId,
            bool bUseNodeName = true,
            int connectionMax = 1000)
        {
            // resultList の参照を共有し、排他制御させるためのロック用オブジェクトを定義
            object resultListLock = new object();

            // 結果をリストに格納しながら処理を実行する
            var ret = (await Umbrella.PF.BusinessLogic.CryptPjl.CryptPjl.SetCryptPjlData(
                umbrellaCallbackResult => {
                    // 結果の排他制御
                    lock (resultListLock)
                    {
                        // The lock object is created per call, so it serializes Add only among
                        // this call's callbacks. pipe.Write runs outside the lock and is not
                        // serialized by it.
                        resultList.Add(umbrellaCallbackResult);
                    }

                    // AppPF に実行中レスポンスを返す
                    pipe.Write(UmbrellaCommand.CreateScenarioIsRunningCommand(
                        scenarioId,
                        umbrellaCallbackResult).ToJson());
                },
                deviceDataList,
                cryptPjlDataPath,
                providerId,
                devicePassword,
                config,
                cancelToken,
                bUseNodeName,
                connectionMax)).ToList();

            // The result comes from SetCryptPjlData's return value materialized with ToList, not
            // from resultList.
            return ret;
        }
    }
}

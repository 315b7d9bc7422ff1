/*
 * Runs a notification pass over registered devices in one of three modes: master, client and test.
 * In master and test modes, a task for local devices and one task per Azure profile are started
 * together and awaited. Their per-device results are merged so the newest entry per device
 * survives, and their status collections are merged by key. Master mode then sends mail, stores
 * notification history and logs, and runs the drum/belt reset check; client mode runs only the
 * local scenario and pushes its results to an Azure table. OAuth tokens are refreshed before mail
 * only when the email server uses OAuth.
 */
using System;
using Umbrella.Common.Util.OAuth;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Umbrella.DataService.DeviceManager;
using Umbrella.Common.Data.Notification;
using Umbrella.Common.Data.Device;
using Umbrella.PF.Control.Notification;
using Umbrella.PF.BusinessLogic.Contents;
using Umbrella.Common.Util;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.Common.Data.Proxy;
using Umbrella.BackgroundService.OAuth;
using Umbrella.PF.BusinessLogic.Notification;
using DataServiceNotificationMan = Umbrella.DataService.NotificationManager;
using PFBase = Umbrella.PF.BusinessLogic;
using Common = Umbrella.Common;

namespace Umbrella.BackgroundService.DeviceActionScenario.Notification
{
  /// <summary>
  /// 通知用シナリオクラス
  /// </summary>
  internal class NotificationScenario
  {
    /// <summary>
    /// Master用
    /// </summary>
    /// <param name="config">設定ファイルデータ</param>
    /// <param name="target">通信対象</param>
    /// <param name="dbPath">ＤＢパス</param>
    /// <returns>タスク</returns>
    /// <include file='XmlFormat.xml' path='XmlRoot/Description/description[@name="NotificationMasterAsync"]'/>
    public async Task<( DeviceStatusMainResult, List<DeviceData>)> NotificationMasterAsync( ConfigurationControl config, CommunicationTarget target,
                                         string dbPath)
    {
      // ログ出力
      Common.Log.Logger.Inform( Common.Data.Log.LogCategory.Schedule, "Start.");

      // 端末情報取得
      List<DeviceData> devs;
      // The device manager is scoped to this single read; devs stays in use for the whole run
      // after it is disposed.
      using (var devMng = new DeviceManager( dbPath))
      {
        devs = devMng.GetDeviceList( null);
      }
      // Kept open across the run because history may be written twice, after mail and after the
      // reset check; it is disposed in the finally block.
      DataServiceNotificationMan.NotificationManager ntfMng = new DataServiceNotificationMan.NotificationManager( dbPath);

      try
      {
        // 通知作成履歴の取得
        List<NotificationData> ntfDevs = ntfMng.GetNotificationDataList( null);
        // Every task yields a main status result and a per-device result list, and both are merged
        // after all tasks finish.
        var tasks = new List<Task<(DeviceStatusMainResult, List<DeviceStatusScenarioResult>)>>();

        // Azureからの通知を処理するタスクを作成
        if( config.SectionAzureProfile.Any( x => x.Active) &&
          config.SectionAzureConnect.Mode == ModeFilter.Master)
        {
          // Only Azure devices with at least one notification profile are candidates.
          var tmpDev = devs.Where( x => x.NotificationProfiles.Any()).Where( y => y.IsAzureDevice()).ToList();
          if( tmpDev.Any())
          {
            // One table-fetch task is added per configured Azure profile that matches at least one
            // candidate device; the outer check only requires that some profile is Active.
            config.SectionAzureProfile.ForEach( p =>
            {
              var azureTargetDevs = tmpDev.Where( dev => dev.AzureProfiles.Contains(p.ProfileId)).ToList();
              if( azureTargetDevs.Any())
              {
                tasks.Add( NotificationAzure.GetNotificationFromTable( p, azureTargetDevs, // 対象デバイスのみを渡す
                  ProxyHelper.CreateWebProxy( config.SectionProxy)));
              }
            });
          }
        }

        // ローカル((LM,V3P)/(ESC/P-R,ESC/PageColor4))からの通知を処理するタスクを作成
        // 通知か問い合わせのプロファイルが指定されているデバイスだけ対象とする
        var list = devs.Where( x => x.NotificationProfiles.Any()).Where( y => y.IsLocalDevice()).ToList();
        if( list.Any())
        {
          // The last argument is false here and true in client mode.
          tasks.Add( PFBase.Notification.Notification.DeviceNotificationScenario( list, config, target, false));
        }

        // Task.Delay(-1) never completes, so this waits until every task has finished; with no
        // tasks, WhenAll of an empty array completes at once. A faulted task does not throw here,
        // because WhenAny returns the finished task without awaiting it.
        await Task.WhenAny(Task.WhenAll(tasks.ToArray()), Task.Delay(-1));

        List<DeviceStatusScenarioResult> notificationDataResult = new List<DeviceStatusScenarioResult>();
        DeviceStatusMainResult result = new DeviceStatusMainResult();
        foreach( var task in tasks)
        {
          // Each task has already finished, so this just takes its result, or rethrows its
          // exception and ends the run.
          var taskRet = await task;
          var statusResult = taskRet.Item1;
          var ntfDataResult = taskRet.Item2;

          // DeviceStatusScenarioResult同士の配列を統合
          notificationDataResult = notificationDataResult.Union( ntfDataResult ?? new List<DeviceStatusScenarioResult>()).GroupBy(x => x.DeviceId).Select(x => x.OrderByDescending(r => r.LastUpdateDate).First()).ToList();

          // The union above keeps one entry per DeviceId, the one with the latest LastUpdateDate;
          // for example, entries for one device dated 10:00 and 10:05 leave only the 10:05 entry.
          // The task's own list is cleared once its entries are merged.
          ntfDataResult?.Clear();

          // DeviceStatusMainResultのCollectionResultを統合
          var resultDict = result.CollectionResult.Concat( statusResult.CollectionResult).GroupBy(c => c.Key).ToDictionary(c => c.Key, c => c.FirstOrDefault().Value);

          // For duplicate keys, GroupBy keeps the first value, so an earlier task's entry wins
          // over a later one, unlike the device results above.
          result.CollectionResult = resultDict;
          // The last task reporting a non-None OtherResult decides the merged value.
          if( statusResult.OtherResult != DeviceStatusOtherResult.None)
          {
            result.OtherResult = statusResult.OtherResult;
          }
        }

        // OAuth
        var oauthData = OAuthService.GetOAuthData( dbPath);
        // The client id depends on the stored authentication type.
        string clientId = OAuthService.GetClientId(oauthData.AuthenticationType);
        OAuthUtil oauthUtil = new OAuthUtil( oauthData, config.SectionProxy, clientId);

        // メール配信処理
        if( config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth)
        {
          // Without OAuth mail, the helper built from stored data is passed on unrefreshed.
          oauthUtil = await OAuthService.RefreshTokensAsync( dbPath, oauthUtil).ConfigureAwait( false);
        }

        // All devices and the earlier creation history are passed, not just the devices that were
        // queried. Item1 carries the main result with its log entries, and Item2 carries new
        // history data, which may be null.
        var ret = await PFBase.Notification.Notification.DeviceNotificationSendMail( devs, ntfDevs, config,  result, notificationDataResult, oauthUtil).ConfigureAwait( false);

        // History is stored only when the mail step produced some.
        if( ret.Item2 != null)
        {
          // 通知作成履歴の保存
          ntfMng.AddNotificationData( ret.Item2);
        }

        // The log is written whether or not history was produced.
        using (var ntfLogMng = new DataServiceNotificationMan.NotificationLogManager( dbPath))
        {
          // ログの記録
          ntfLogMng.AddNotificationLog( ret.Item1.LogResult);
        }

        if( ret.Item2 != null)
        {
          // ドラムベルトのリセット有無の確認
          var resetDevs = await Task.Run(() => { return DrumBeltReset.DoDrumBeltReset( ret.Item2, devs, config); });
          // The reset check runs on the thread pool, and its output is stored as history as well.
          ntfMng.AddNotificationData( resetDevs);
        }

        // ログ出力
        Common.Log.Logger.Inform( Common.Data.Log.LogCategory.Schedule, "Finish.");
        // The device list returned is the one read at the start of the run.
        return (ret.Item1, devs);
      }
      finally
      {
        ntfMng?.Dispose();
      }
    }

    /// <summary>
    /// クライアントモード用
    /// </summary>
    /// <param name="config">設定ファイルデータ</param>
    /// <param name="target">通信対象</param>
    /// <param name="dbPath">ＤＢパス</param>
    /// <returns>タスク</returns>
    /// <include file='XmlFormat.xml' path='XmlRoot/Description/description[@name="NotificationClientModeAsync"]'/>
    public async Task NotificationClientModeAsync( ConfigurationControl config, CommunicationTarget target,
                                         string dbPath)
    {
      // ログ出力
      Common.Log.Logger.Debug( Common.Data.Log.LogCategory.Schedule, "Client Start.");

      // パラメータチェック
      if( config == null || string.IsNullOrEmpty( dbPath))
      {
        // Bad parameters are logged and the method returns without throwing; target is not
        // checked.
        Common.Log.Logger.Fatal( Common.Data.Log.LogCategory.Schedule, string.Format( "NotificationClientModeAsync: parameter error:config={0}, target={1}, dbPath={2}", config, target, dbPath));
        return;
      }

      // 端末情報取得
      List<DeviceData> devs;
      using (var devMng = new DeviceManager( dbPath))
      {
        // Client mode handles local devices only; Azure devices are skipped.
        devs = devMng.GetDeviceList(null).Where( x => x.IsLocalDevice()).ToList();
      }
      // 対象機器がない場合は終了
      if( !devs.Any())
      {
        return;
      }

      DataServiceNotificationMan.NotificationManager ntfMng = new DataServiceNotificationMan.NotificationManager( dbPath);

      try
      {
        // 通知/問い合わせ処理
        var ret = await PFBase.Notification.Notification.DeviceNotificationScenario( devs, config, target, true);

        // A null per-device list counts as failure, so no table update is made.
        if( ret.Item2 == null)
        {
          Common.Log.Logger.Inform( Common.Data.Log.LogCategory.Schedule, "Client finished with error.");
          return;
        }
        // テーブル通信データの更新
        var azure = config.SectionAzureProfile.FirstOrDefault();
        // Only the first Azure profile is considered, and only when it is active and has a table
        // URI.
        if( azure != null &&
          devs.Any() &&
          azure.Active &&
          !string.IsNullOrEmpty( azure.TableUri))
        {
          // Entries without a DeviceId are left out of the table update.
          var devList = ret.Item2.Where( x => !String.IsNullOrEmpty( x.DeviceId)).ToList();
          await Common.Util.Azure.AzureCommon.UpdateTableDeviceNotificationAsync( azure, config.SectionProxy, devList);
        }

        // ログ出力
        Common.Log.Logger.Debug(Common.Data.Log.LogCategory.Schedule, "Client Finish.");
      }
      finally
      {
        ntfMng?.Dispose();
      }
    }

    /// <summary>
    /// テスト用
    /// </summary>
    /// <param name="config">設定ファイルデータ</param>
    /// <param name="profileId">プロファイルID</param>
    /// <param name="emailTo">PUSH MAIL宛先</param>
    /// <param name="dbPath">ＤＢパス</param>
    /// <returns>タスク</returns>
    /// <include file='XmlFormat.xml' path='XmlRoot/Description/description[@name="NotificationTestAsync"]'/>
    public async Task<DeviceStatusMainResult> NotificationTestAsync( ConfigurationControl config, string profileId, string emailTo, string dbPath)
    {
      // This empty result is returned when no mail is sent and no task adds to it.
      var result = new DeviceStatusMainResult();

      // 端末情報取得
      DeviceManager devMng = new DeviceManager(dbPath);
      List<DeviceData> devs;
      List<DeviceStatusScenarioResult> notificationDataResult = new List<DeviceStatusScenarioResult>();

      // devMng is not in a using block, so the finally block disposes it.
      try
      {
        devs = devMng.GetDeviceList(null);
        var tasks = new List<Task<(DeviceStatusMainResult, List<DeviceStatusScenarioResult>)>>();

        // Unlike master mode, every local device is included, even one without notification
        // profiles.
        var list = devs.Where( x => x.IsLocalDevice()).ToList();
        if( list.Any())
        {
          tasks.Add(PFBase.Notification.Notification.DeviceNotificationTestScenario(list, config, profileId));
        }
        // Azureのデバイスの取得
        if( config.SectionAzureProfile.Any( x => x.Active) &&
          config.SectionAzureConnect.Mode == ModeFilter.Master)
        {
          var tmpDev = devs.Where( x => x.NotificationProfiles.Any()).Where( y => y.IsAzureDevice()).ToList();
          if( tmpDev.Any())
          {
            config.SectionAzureProfile.ForEach( p =>
            {
              var azureTargetDevs = tmpDev.Where( dev => dev.AzureProfiles.Contains(p.ProfileId)).ToList();
              if( azureTargetDevs.Any())
              {
                tasks.Add( NotificationAzure.GetNotificationFromTable( p, azureTargetDevs, // 対象デバイスのみを渡す
                  ProxyHelper.CreateWebProxy( config.SectionProxy)));
              }
            });
          }
        }

        // The same wait-then-collect pattern as in master mode is used, so task exceptions surface
        // in the loop below.
        await Task.WhenAny(Task.WhenAll(tasks.ToArray()), Task.Delay(-1));

        foreach( var task in tasks)
        {
          var ret = await task;
          var statusResult = ret.Item1;
          var ntfDataResult = ret.Item2;

          // DeviceStatusScenarioResult同士の配列を統合
          notificationDataResult = notificationDataResult.Union( ntfDataResult ?? new List<DeviceStatusScenarioResult>()).GroupBy(x => x.DeviceId).Select(x => x.OrderByDescending(r => r.LastUpdateDate).First()).ToList();

          // Merged the same way as in master mode: the latest entry per device is kept and the
          // task's list is cleared.
          ntfDataResult?.Clear();
          // DeviceStatusMainResultのCollectionResultを統合
          var resultDict = result.CollectionResult.Concat( statusResult.CollectionResult).GroupBy(c => c.Key).ToDictionary(c => c.Key, c => c.FirstOrDefault().Value);

          // An earlier task's value wins for duplicate keys.
          result.CollectionResult = resultDict;
          if( statusResult.OtherResult != DeviceStatusOtherResult.None)
          {
            result.OtherResult = statusResult.OtherResult;
          }
        }

        // 全件エラーでない時
        if( !result.IsCollectionResultAllError())
        {
          // 1件でも成功したデータがある時
          if( notificationDataResult.Any( x => x.Status == DeviceStatusScenarioStatus.Success))
          {
            // OAuth
            var oauthData = OAuthService.GetOAuthData( dbPath);
            // OAuth data is loaded only on the path that actually sends mail.
            string clientId = OAuthService.GetClientId( oauthData.AuthenticationType);
            var oauthUtil = new OAuthUtil( oauthData, config.SectionProxy, clientId);

            // メール配信処理
            if( config.SectionEmailServerSettings.AuthenticationMethod == EmailServerAuthenticationMethod.OAuth)
            {
              // Tokens are refreshed only when the email server uses OAuth.
              oauthUtil = await OAuthService.RefreshTokensAsync( dbPath, oauthUtil).ConfigureAwait(false);
            }
            // When mail is sent, the mail scenario's result is returned instead of the merged
            // collection result.
            return await PFBase.Notification.Notification.DeviceNotificationTestScenarioMail(devs, config, profileId, emailTo, notificationDataResult, oauthUtil).ConfigureAwait(false);
          }
        }
        // Reached when every collection result is an error or no device result succeeded, so no
        // test mail is sent.
        return result;
      }
      finally
      {
        devMng?.Dispose();
      }
    }
  }
}

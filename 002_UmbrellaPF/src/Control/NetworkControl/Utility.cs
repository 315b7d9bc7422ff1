/*
 * Reads network tuning values from appSettings once, when the type is first used, and exposes them
 * as static properties. Any missing, malformed or out-of-range setting falls back to a built-in
 * default. Those values feed three uses: the send timeout calculation, a per-thread random delay
 * before HTTP retries, and a startup log line that records the running build's identity next to
 * the settings actually in effect.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;

namespace Umbrella.PF.Control.NetworkControl
{
    public class Utility
    {
        /// <summary>
        ///  ネットワーク上の速度(kbps) config.xmlに値がなければこの値を使用する
        /// </summary>
        public static int BaseSpeedKbps { get; } = ReadAppSettingInt("NetworkBaseSpeedKbps", 400, 1, 1000000);

        /// <summary>
        ///  タイムアウト値の余裕秒数 config.xmlに値がなければこの値を使用する
        /// </summary>
        public static int TimeoutMarginSec { get; } = ReadAppSettingInt("NetworkTimeoutMarginSec", 60, 0, 3600);

        /// <summary>
        /// 読み書きタイムアウト値の係数（ターゲット機により遅い場合があるため）
        /// </summary>
        public static int ReadWriteTimeoutMultiplier { get; } = ReadAppSettingInt("NetworkReadWriteTimeoutMultiplier", 2, 1, 10);

        /// <summary>
        /// HTTP再試行回数
        /// </summary>
        public static int HttpRetryCount { get; } = ReadAppSettingInt("NetworkHttpRetryCount", 3, 1, 10);

        /// <summary>
        /// 再試行前の jitter 最大ミリ秒（同時の再試行を散らす）
        /// </summary>
        public static int HttpJitterMaxMs { get; } = ReadAppSettingInt("NetworkHttpJitterMaxMs", 0, 0, 10000);

        /// <summary>
        /// Each thread gets its own Random instance, because Random is not safe to share across
        /// threads. The field starts as null on every thread, so it must be created lazily.
        /// </summary>
        [ThreadStatic]
        private static Random? _threadRandom;

        public static int NextJitterMs()
        {
            // Jitter is off when the maximum is 0, which is the default. In that case no Random is
            // ever created.
            if (HttpJitterMaxMs <= 0)
            {
                return 0;
            }

            if (_threadRandom == null)
            {
                // Mixing the tick count with the managed thread id gives threads created in the
                // same tick different seeds, so their delays do not line up.
                _threadRandom = new Random(Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId);
            }

            // Next's upper bound is exclusive, so the +1 makes the configured maximum reachable;
            // with a maximum of 500 the result is anywhere from 0 to 500 inclusive.
            return _threadRandom.Next(0, HttpJitterMaxMs + 1);
        }

        /// <summary>
        /// Runs inside the static property initializers. Any failure reading configuration
        /// therefore returns the default instead of escaping from type initialization.
        /// </summary>
        private static int ReadAppSettingInt(string key, int defaultValue, int min, int max)
        {
            try
            {
                string? raw = System.Configuration.ConfigurationManager.AppSettings[key];
                if (string.IsNullOrEmpty(raw))
                {
                    return defaultValue;
                }

                // Parsing uses the invariant culture with NumberStyles.Integer, which accepts a
                // leading sign and surrounding whitespace but no group separators; "1,000" falls
                // back to the default.
                if (!int.TryParse(raw, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int parsed))
                {
                    return defaultValue;
                }

                // The range is inclusive at both ends; for the retry count, 10 is accepted and 11
                // returns the default of 3.
                if (parsed < min || parsed > max)
                {
                    return defaultValue;
                }

                return parsed;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// 送信用のタイムアウト時間を計算する
        /// </summary>
        /// <param name="sendFileByteSize"></param>
        /// <returns></returns>
        internal static int TimeoutSec(int sendFileByteSize)
        {
            // bps = kbps * 1000 / 8byte
            int bpsByte = BaseSpeedKbps * 1000 / 8;

            // 送信サイズ ÷ 理論上の秒 + 余裕（マージン）秒数
            return sendFileByteSize / bpsByte + TimeoutMarginSec;
        }

        /// <summary>
        /// The entry assembly's name, the file version from the file on disk and the CLR ManifestModule
        /// MVID (so different PF builds in the same root log folder stay tellable from the log files).
        /// Extra terms can always be passed and appended to the same line.
        /// </summary>
        public static void LogStartupBanner(string? extra = null)
        {
            // The whole banner is guarded so that a reflection or file-version failure only writes
            // to Trace and never interrupts startup.
            try
            {
                Assembly? entry = Assembly.GetEntryAssembly();
                string assemblyName = entry?.GetName()?.Name ?? "unknown";
                // Location is empty for assemblies that were not loaded from a file, and
                // GetVersionInfo needs a real path, hence the guard.
                string fileVersion = string.IsNullOrEmpty(entry?.Location)
                    ? "unknown"
                    : FileVersionInfo.GetVersionInfo(entry!.Location).FileVersion;
                // The module version id differs for every build, so two builds with the same file
                // version can still be told apart in the log.
                string mvid = entry?.ManifestModule?.ModuleVersionId.ToString("D", CultureInfo.InvariantCulture)
                    ?? "unknown";

                string line = string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} {1} MVID={2} / retry={3} jitter={4} margin={5} baseSpeed={6} rwMul={7}",
                    assemblyName,
                    fileVersion,
                    mvid,
                    HttpRetryCount,
                    HttpJitterMaxMs,
                    TimeoutMarginSec,
                    BaseSpeedKbps,
                    ReadWriteTimeoutMultiplier);
                // Extra text goes on the same line after a single space; null or empty adds
                // nothing.
                if (!string.IsNullOrEmpty(extra))
                {
                    line = line + " " + extra;
                }

                Logger.Inform(LogCategory.General, line);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("LogStartupBanner skipped: " + ex.GetType().Name + ": " + ex.Message);
            }
        }
    }
}

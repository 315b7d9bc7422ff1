/*
 * Resolves a port name to a typed port by trying each source in turn.
 */
namespace Umbrella.PF.Interface.Printer
{
    public static class PortGetter
    {
        /// <summary>
        /// ポート情報を取得します。
        /// </summary>
        /// <param name="portName">ポート名。</param>
        /// <returns>ポート情報。</returns>
        public static IPort Get(string portName)
        {
            // The order is WSD, then standard TCP/IP, then USB; the Etc fallback means the result
            // is never null.
            return WsdPortGetter.Get(portName) ??
                   NetworkPortGetter.Get(portName) ??
                   UsbPortGetter.Get(portName) ?? new ETCPort(portName);
        }
    }
}

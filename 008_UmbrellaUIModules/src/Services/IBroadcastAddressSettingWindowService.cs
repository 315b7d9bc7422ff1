using System.Net;
using UmbrellaUIModules.Models;
using UmbrellaUIModules.ViewModels;

namespace UmbrellaUIModules.Services
{
    /// <summary>
    /// ブロードキャスト・アドレス設定画面
    /// </summary>
    public interface IBroadcastAddressSettingWindowService : ICollectionControllerService
    {
        /// <summary>
        /// ダイアログ表示    
        /// </summary>        
        /// <param name="ipAddress">Ipアドレス</param>
        /// <returns>ダイアログ結果</returns>
        Result<IPAddress> ShowDialog(IPAddress ipAddress = null);
    }
}

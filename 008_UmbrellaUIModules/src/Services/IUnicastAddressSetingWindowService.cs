namespace UmbrellaUIModules.Services
{
    /// <summary>
    /// ユニキャスト・アドレス設定画面
    /// </summary>
    public interface IUnicastAddressSetingWindowService : ICollectionControllerService
    {
    }
}

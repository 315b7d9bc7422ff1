namespace UmbrellaUIModules.Services
{
    /// <summary>
    /// エージェント・アドレス設定画面
    /// </summary>
    public interface IAgentAddressSettingWindowService : ICollectionControllerService
    {
    }
}

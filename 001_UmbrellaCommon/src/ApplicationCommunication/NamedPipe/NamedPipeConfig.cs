namespace Umbrella.Common.ApplicationCommunication.NamedPipe
{
    /// <summary>
    /// 名前付きパイプの構成。
    ///
    /// 名前付きパイプは、同じコンピューター上のプロセス間の通信手段です。
    /// このクラスは、名前付きパイプを作成するための定数を保持します。
    /// </summary>
    public static class NamedPipeConfig
    {
        /// <summary>
        /// パイプ通信に使用される名前。
        /// </summary>
        public const string PipeName = "UmbrellaPipe";

        /// <summary>
        /// RPCサーバー用のパイプ名。
        /// </summary>
        public const string RpcPipeName = "UmbrellaRpcPipe";

        /// <summary>
        /// パイプを経由して同時に通信できる最大クライアント数。
        /// </summary>
        public const int MaxConnect = 4;
    }
}

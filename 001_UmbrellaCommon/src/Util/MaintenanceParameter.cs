namespace Umbrella.Common.Util
{
    /// <summary>
    /// 機器のメンテナンス情報のID
    /// </summary>
    public static class BrInfoMaintenanceConst
    {
        /// <summary>
        /// 黒トナー
        /// </summary>
        public  const int TonerInkBlackId = 49;

        /// <summary>ベルト</summary>
        public const int BeltId = 104;

        /// <summary>PFキット1</summary>
        public const int PfKit1Id = 53;

        /// <summary>ドラム</summary>
        public const int DrumId = 99;

        /// <summary>ウェイストボックス</summary>
        public const int WasteBoxId = 85;

        /// <summary>定着器</summary>
        public const int FuserId = 84;

        /// <summary>レーザー</summary>
        public const int LaserId = 103;

        /// <summary>ウェイストタンク</summary>
        public const int WasteTankId = 205;
    }

    /// <summary>
    /// 機器交換回数のＩＤ
    /// </summary>
    public static class BrInfoReplaceCountConst
    { /// <summary>
      /// 黒トナー
      /// </summary>
        public const int TonerInkBlackId = 160;

        /// <summary>ウェイストボックス</summary>
        public const int WasteBoxId = 135;

        /// <summary>ドラム</summary>
        public const int DrumId = 130;
    }
}

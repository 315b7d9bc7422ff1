using System;
using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;

namespace Umbrella.PF.BusinessLogic.Deploy
{
    public abstract class Profile
    {
        public DeviceData Device { get; }
        public SettingFileData SettingFileData { get; set; }

        /// <summary>
        /// edpkのパスワードか、デバイスのパスワードか安易に誤った状態で使うことを防ぐ
        /// 実際には編集のケースがない状態からリリースされていて、暗号化したファイルをロードした後、
        /// 編集画面をスキップして画面描写できはするのだが、予期しない不具合を発生させぬよう予防する
        /// </summary>
        public string EdpkPassword { get; set; }

        /// <summary>
        /// Profile Constructor
        /// </summary>
        protected Profile(DeviceData device, SettingFileData settingFileData, string edpkPassword = null)
        {
            Device = device;
            SettingFileData = settingFileData;
            // A null password is stored as an empty string, so EdpkPassword is not null after
            // construction. The setter can still assign null later.
            EdpkPassword = edpkPassword ?? String.Empty;
        }

        /// <summary>
        /// useNodeName: whether the device's address is resolved from its node name first.
        /// </summary>
        protected Profile(DeviceData device, SettingFileData settingFileData, string edpkPassword, bool useNodeName)
            : this(device, settingFileData, edpkPassword)
        {
            device.UseNodeName = useNodeName;
        }
    }
}

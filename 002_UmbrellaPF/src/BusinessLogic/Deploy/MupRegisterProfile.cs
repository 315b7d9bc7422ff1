using Umbrella.Common.Data.Deploy;
using Umbrella.Common.Data.Device;

namespace Umbrella.PF.BusinessLogic.Deploy
{
	/// <summary>
	/// プロファイルデータ 
	/// </summary>
	public class MupRegisterProfile : Profile
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="device">送信元のデバイス情報</param>
		/// <param name="settingFileData">予め取得しておいた設定データ</param>
		/// <param name="edpkPassword">設定データを展開するためのパスワード情報</param>
		/// <param name="useNodeName">IPアドレスを解決するにあたってNodeName解決を優先するか否か</param>
		public MupRegisterProfile(DeviceData device, SettingFileData settingFileData, string edpkPassword, bool useNodeName) : base(device, settingFileData, edpkPassword, useNodeName) { }

	}
}

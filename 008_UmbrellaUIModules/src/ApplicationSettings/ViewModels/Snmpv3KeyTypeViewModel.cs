/*
 * Pairs an SNMPv3 key type with its combo box label from resources: Password gets the password
 * text, and every other key type gets the binary-key text.
 */
using UmbrellaUIModules.ApplicationSettings.Models;
using Umbrella.Common.Data.ConfigurationControl;

namespace UmbrellaUIModules.ApplicationSettings.ViewModels
{
    class Snmpv3KeyTypeViewModel 
    {
        /// <summary>
        /// The enum value the label stands for, so a selected item maps back to a key type.
        /// </summary>
        public ConfigurationSectionSNMP.Snmpv3KeyType  Snmpv3KeyType { get; }

        //対応するメッセージ
        public string KeyTypeMessage { get; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        /// <param name="type">SNMPv3鍵タイプ</param>
        public Snmpv3KeyTypeViewModel(ConfigurationSectionSNMP.Snmpv3KeyType type) {
            this.Snmpv3KeyType = type;
            KeyTypeMessage = type == ConfigurationSectionSNMP.Snmpv3KeyType.Password ? Properties.Resources.SnmpV3SettingsDlg_ComboBoxItem_Password : Properties.Resources.SnmpV3SettingsDlg_ComboBoxItem_BinaryKey;
        }
    }
}

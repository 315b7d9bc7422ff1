/*
 * Turns an ini parse error code into one display message. The message is built from resource
 * strings, a blank line, and the section or key name taken from errorDetails. Most codes use only
 * errorDetails[0]. IncorrectKeyUnderSection reads a section from index 0 and a key from index 1,
 * and some codes print fixed section and key names instead. A code with no case produces an empty
 * string.
 */
using System;
using System.Collections.Generic;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.Models
{
    /// <summary>
    /// iniファイル文法エラーメッセージ生成クラス
    /// </summary>
    public static class IniErrorMessageUtil
    {
        /// <summary>
        /// 文法エラーメッセージを生成する
        /// </summary>
        /// <param name="errcode">エラーコード</param>
        /// <param name="errorDetails">エラー詳細リスト</param>
        /// <returns>エラーメッセージ</returns>
        public static string MakeMessage(ConfigurationControlBase.ParseIniFileError errcode, List<string> errorDetails)
        {
            // Pieces are joined with no separator at the end, so each piece carries its own line
            // breaks.
            List<string> resList = new List<string>();

            switch (errcode)
            {
                case ConfigurationControlBase.ParseIniFileError.IncorrectSection:
                    resList.Add(Properties.Resources.Message_Error_IncorrectSection);
                    resList.Add(Environment.NewLine + Environment.NewLine);
                    resList.Add(Properties.Resources.Message_Error_IncorrectSectionName);
                    // The name is appended only when errorDetails has an entry, so an empty list
                    // yields the message and label with no name after them.
                    if (errorDetails.Count > 0)
                    {
                        resList.Add(errorDetails[0]);
                    }
                    break;
                case ConfigurationControlBase.ParseIniFileError.DuplicatedSection:
                    resList.Add(Properties.Resources.Message_Error_DuplicatedSection);
                    resList.Add(Environment.NewLine + Environment.NewLine);
                    resList.Add(Properties.Resources.Message_Error_DuplicatedSectionName);
                    if (errorDetails.Count > 0)
                    {
                        resList.Add(errorDetails[0]);
                    }
                    break;
                case ConfigurationControlBase.ParseIniFileError.IncorrectKey:
                    resList.Add(Properties.Resources.Message_Error_IncorrectKey);
                    resList.Add(Environment.NewLine + Environment.NewLine);
                    resList.Add(Properties.Resources.Message_Error_IncorrectKeyName);
                    if (errorDetails.Count > 0)
                    {
                        resList.Add(errorDetails[0]);
                    }
                    break;
                case ConfigurationControlBase.ParseIniFileError.DuplicatedKey:
                    resList.Add(Properties.Resources.Message_Error_DuplicatedKey);
                    resList.Add(Environment.NewLine + Environment.NewLine);
                    resList.Add(Properties.Resources.Message_Error_DuplicatedKeyName);
                    if (errorDetails.Count > 0)
                    {
                        resList.Add(errorDetails[0]);
                    }
                    break;
                // Needs no details: it reports the missing file and says that the default setup is
                // loaded.
                case ConfigurationControlBase.ParseIniFileError.IniFileNotFound:
                    resList.Add(Properties.Resources.Message_Error_IniNotFound);
                    resList.Add(Environment.NewLine + Environment.NewLine);
                    resList.Add(Properties.Resources.Message_Info_LoadDefaultSetup);
                    break;
                // Reuses the duplicated-key headline but labels the detail as a section name.
                case ConfigurationControlBase.ParseIniFileError.MultipleDeviceLogKey:
                    resList.Add(Properties.Resources.Message_Error_DuplicatedKey);
                    resList.Add(Environment.NewLine + Environment.NewLine);
                    resList.Add(Properties.Resources.Message_Error_DuplicatedSectionName);
                    if (errorDetails.Count > 0)
                    {
                        resList.Add(errorDetails[0]);
                    }
                    break;
                // Expects up to two details, the section first and then the key: for example,
                // errorDetails of Etc and foo gives the label, then [Etc] and a newline, then the
                // key label, then foo.
                case ConfigurationControlBase.ParseIniFileError.IncorrectKeyUnderSection:
                    resList.Add(Properties.Resources.Message_Error_IncorrectKey);
                    resList.Add(Environment.NewLine + Environment.NewLine);
                    resList.Add(Properties.Resources.Message_Error_DuplicatedSectionName);
                    if (errorDetails.Count > 0)
                    {
                        resList.Add("[" + errorDetails[0] + "]\n");
                    }
                    else
                    {
                        // Writes a bare newline when there is no section, so the key label still
                        // starts on its own line.
                        resList.Add("\n");
                    }
                    resList.Add(Properties.Resources.Message_Error_IncorrectKeyName);
                    // The key is added only when a second detail exists; with one detail, the key
                    // label ends the message.
                    if (errorDetails.Count > 1)
                    {
                        resList.Add(errorDetails[1]);
                    }
                    break;
                // Ignores errorDetails and always names the DeviceTarget.IPRange section and both
                // range keys.
                case ConfigurationControlBase.ParseIniFileError.IncorrectIpRange:
                    resList.Add(Properties.Resources.Message_Error_Ip);
                    resList.Add(Environment.NewLine + Environment.NewLine);
                    resList.Add(Properties.Resources.Message_Error_DuplicatedSectionName);
                    resList.Add("[DeviceTarget.IPRange]\n");
                    resList.Add(Properties.Resources.Message_Error_IncorrectKeyName);
                    resList.Add("range.start\n");
                    resList.Add(Properties.Resources.Message_Error_IncorrectKeyName);
                    resList.Add("range.end\n");
                    break;
                // Ignores errorDetails and always names the Etc section and the snmpv3.pri_key
                // key, followed by a blank line and the weak-key note.
                case ConfigurationControlBase.ParseIniFileError.Incorrect8CharacterKey:
                    resList.Add(Properties.Resources.Message_Error_IncorrectKey);
                    resList.Add(Environment.NewLine + Environment.NewLine);
                    resList.Add(Properties.Resources.Message_Error_DuplicatedSectionName);
                    resList.Add("[Etc]\n");
                    resList.Add(Properties.Resources.Message_Error_IncorrectKeyName);
                    resList.Add("snmpv3.pri_key\n");
                    resList.Add(Environment.NewLine);
                    resList.Add(Properties.Resources.Message_Error_WeakKey);
                    break;
                case ConfigurationControlBase.ParseIniFileError.InternalError:
                    resList.Add(Properties.Resources.Message_Error_Internal);
                    resList.Add(Environment.NewLine + Environment.NewLine);
                    // Interpolating errcode prints the enum member name, here InternalError.
                    resList.Add($"{Properties.Resources.Message_Error_Code} {errcode}");
                    break;
            }
            return string.Join(string.Empty, resList);
        }
    }
}

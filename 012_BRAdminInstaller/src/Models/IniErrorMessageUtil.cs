using System;
using System.Collections.Generic;
using BRAdmin.Installer.Properties;
using Umbrella.Common.Data.ConfigurationControl;

namespace BRAdmin.Installer.Models
{
    /// <summary>
    /// The message for a setting.ini the installer cannot use: the given message, or one naming
    /// the parse result, followed by the items at fault.
    /// </summary>
    public static class IniErrorMessageUtil
    {
        public static string MakeMessage(ConfigurationControlBase.ParseIniFileError errcode, List<string> errorDetails, string message)
        {
            var head = string.IsNullOrEmpty(message) ? string.Format(Resources.Message_Error_IniFile, errcode) : message;
            return errorDetails == null || errorDetails.Count == 0
                ? head
                : head + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, errorDetails);
        }
    }
}

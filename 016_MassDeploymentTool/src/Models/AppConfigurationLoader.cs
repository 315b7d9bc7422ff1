/*
 * Base for settings readers that take values from the appSettings section. A missing, empty or
 * unreadable entry becomes the caller's default, and the ON and TRUE flags are matched
 * case-insensitively after trimming spaces.
 */
using System;
using System.Configuration;

namespace MassDeploymentTool.Models
{
    internal abstract class AppConfigurationLoader
    {
        protected static string GetValue(string key, string defaultValue)
        {
            try
            {
                var value = ConfigurationManager.AppSettings[key];
                return string.IsNullOrEmpty(value) ? defaultValue : value;
            }
            catch
            {
                return defaultValue;
            }
        }

        protected static bool IsOnValue(string key)
        {
            return GetValue(key, "OFF").Trim().ToUpperInvariant() == "ON";
        }

        protected static bool GetBooleanValue(string key)
        {
            return GetValue(key, "FALSE").Trim().ToUpperInvariant() == "TRUE";
        }
    }
}

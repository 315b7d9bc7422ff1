/*
 * Finds, by reflection, the public instance property of a DeviceLogData whose CsvHelper Name
 * attribute has a first name equal to the given ID, then returns that property's value as a
 * string. It returns null when no property matches or the value is null.
 */
using CsvHelper.Configuration.Attributes;
using System.Reflection;
using Umbrella.Common.Data.DeviceLog;

namespace Umbrella.PF.Control.DeviceLog
{
    public static class DeviceLogUtil
    {
        /// <summary>
        /// 出力したい項目のIDと、
        /// それに対応するDeviceLogData のプロパティを名前を取得する
        /// プロパティからは値を返す
        /// </summary>
        public static string GetPropertyValue(DeviceLogData data, string idName)
        {
            string propertyName = null;
            // プロパティ名を取得
            foreach (var x in data.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                // Properties without a Name attribute yield null, so the null-conditional check
                // skips them; only the first listed name is compared, and the first matching
                // property wins.
                NameAttribute attr = (NameAttribute)x.GetCustomAttribute(typeof(NameAttribute));
                if (attr?.Names[0] == idName)
                {
                    propertyName = x.Name;
                    break;
                }
            }

            // 指定した名前がなかった
            if (string.IsNullOrEmpty(propertyName))
            {
                return null;
            }

            // プロパティから値を取得
            var prop = data.GetType().GetProperty(propertyName);
            if (prop == null)
            {
                return null;
            }

            // 値が null だったら null を返す
            if (prop.GetValue(data) != null)
            {
                return prop.GetValue(data).ToString();
            }
            else
            {
                return null;
            }
        }
    }
}

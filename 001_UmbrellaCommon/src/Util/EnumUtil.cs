using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Umbrella.Common.Util
{
    public static class EnumUtil
    {
        /// <summary>
        /// The name the value was first declared under; ToString gives any of the names that share
        /// a value (CallbackResult, LogCategory), this one is printed and written to result files.
        /// </summary>
        public static string GetDeclaredName(this Enum value)
        {
            return value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => value.Equals(f.GetValue(null)))?.Name ?? value.ToString();
        }

        public static string GetDescription(this Enum value, bool isTop = false)
        {
            string enumStr = string.Empty;
            Type type = value.GetType();
            DescriptionAttribute attribute = null;

            // isTop reads the Description on the enum type itself instead of on the member.
            if (isTop)
            {
                attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(type, typeof(DescriptionAttribute));
            }
            else
            {
                // メンバ情報(名称)
                string name = Enum.GetName(type, value);
                // GetName returns null for a value with no named member, such as a combined flag;
                // that case yields an empty string.
                if (name != null)
                {
                    // フィールド情報
                    FieldInfo fieldInfo = type.GetField(name);
                    if (fieldInfo != null)
                    {
                        attribute = Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute), false) as DescriptionAttribute;
                    }
                }
            }

            // A missing attribute and an empty description both return an empty string, never
            // null.
            if (attribute != null && !string.IsNullOrEmpty(attribute.Description))
            {
                enumStr = attribute.Description;
            }

            return enumStr;
        }
    }
}

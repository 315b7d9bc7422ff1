/*
 * Writes one value into a configuration section property picked by a member lambda such as s =>
 * s.UsbPeriod, and chooses the setter by the property's type. Int32 and plain string properties go
 * to CheckAndSetTempValue as text. Strings tagged as cipher or hash keys go to their own key
 * setters. List<> properties are checked as a whole before they are stored, and the
 * ParseIniFileError from the section is folded into an int result where 0 means accepted.
 */
using log4net;
using System;

using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Linq.Expressions;

namespace Umbrella.Common.Data.ConfigurationControl
{
    public static class ConfigurationPropertySetHelper
    {
        /// <summary>
        /// Returns 1 when the lambda names a field, when the type has no branch, or when a section
        /// method reports anything other than Normal. The list path instead returns the list
        /// methods' own int result.
        /// </summary>
        public static int CheckAndSet<T, TP>(this T obj, Expression<Func<T, TP>> lambda, TP value) where T : ConfigurationSectionBase
        {
            int result = 0;
            ConfigurationControlBase.ParseIniFileError error = ConfigurationControlBase.ParseIniFileError.Normal;
            ConfigurationSectionBase obj2 = (ConfigurationSectionBase)obj;

            // A body that is not a plain member access, for example one wrapped in a conversion,
            // matches no branch, and the method returns 0.
            var operand = lambda.Body as MemberExpression;
            if (operand != null)
            {
                PropertyInfo? prop = operand.Member as PropertyInfo;
                if (prop == null)
                {
                    return 1;
                }

                // GetTypeCode reports an enum by its underlying type, so an int-based enum such as
                // Lang takes the Int32 branch and is passed by name: DeviceStatusLanguage.English
                // becomes "English".
                var typeCode = Type.GetTypeCode(prop.PropertyType);
                switch (typeCode)
                {
                    case TypeCode.Int32:
                        {
                            error = obj2.CheckAndSetTempValue(prop, value.ToString());
                            break;
                        }
                    case TypeCode.String:
                        {
                            // The cipher check runs before the hash check, so a property with both
                            // attributes uses only CheckAndSetCipherKey. Both key setters take the
                            // key name from the SectionKey attribute, not from the property.
                            CipherKeyAttribute? itemCK = (CipherKeyAttribute?)Attribute.GetCustomAttribute(prop, typeof(CipherKeyAttribute));
                            if (itemCK != null)
                            {
                                SectionKeyAttribute? itemV = (SectionKeyAttribute?)Attribute.GetCustomAttribute(prop, typeof(SectionKeyAttribute));
                                error = obj2.CheckAndSetCipherKey(itemV.SectionItem, value.ToString(), itemCK.Ext, false);
                                break;
                            }

                            HashKeyAttribute? itemHK = (HashKeyAttribute?)Attribute.GetCustomAttribute(prop, typeof(HashKeyAttribute));
                            if (itemHK != null)
                            {
                                SectionKeyAttribute? itemV = (SectionKeyAttribute?)Attribute.GetCustomAttribute(prop, typeof(SectionKeyAttribute));
                                error = obj2.CheckAndSetHashKey(itemV.SectionItem, value.ToString(), itemHK.Ext, false);
                                break;
                            }

                            error = obj2.CheckAndSetTempValue(prop, value.ToString());
                        }
                        break;
                    // Any type not handled above reaches this branch, bool included. It counts as
                    // an error unless it is a List<>.
                    default:
                        {
                            Type type = prop.PropertyType;
                            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                            {
                                // The value must really be a List<string>; any other element type
                                // makes this cast throw InvalidCastException. The list is stored
                                // only if the whole-list check returns 0.
                                List<string> temp = (List<string>)(object)value;
                                result = obj2.CheckAllListString(prop, temp);
                                if (result == 0)
                                {
                                    result = obj2.CheckAndSetList(prop, temp);
                                }

                                break;
                            }


                            error = ConfigurationControlBase.ParseIniFileError.FileNotFound;
                            break;
                        }
                }


            }

            if (error != ConfigurationControlBase.ParseIniFileError.Normal)
            {
                result = 1;
            }

            return result;
        }

    }
}

/*
 * Compares two configurations property by property through reflection to tell whether anything
 * differs. CompareSetting walks the top-level properties, sends single sections to Compare and
 * lists of sections to CompareList, which pairs the elements by position and compares each pair
 * with Compare. Every method returns false at the first difference it finds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.Models.Configurations
{
    public static class ConfigurationControlComparer
    {
        /// <summary>
        /// Declared property types whose values Compare checks by value; enums are accepted
        /// separately, and properties of other types get no value check.
        /// </summary>
        private static readonly List<Type> ValidTypes = new List<Type> { typeof(List<string>), typeof(string), typeof(bool), typeof(int) };
        public static bool CompareList<T>(this List<T> t1, List<T> t2) where T : ConfigurationSectionBase
        {
            // Lists of different length differ at once; equal-length lists, including two empty
            // ones, go on to the pairwise check.
            if (t1.Count != t2.Count)
            {
                return false;
            }

            // Zip pairs elements by index, so order matters: [a, b] against [x, y] calls
            // x.Compare(a) and y.Compare(b), and All is true only if both match.
            return t1.Zip(t2, (m, n) => n.Compare(m)).All(n => n);
        }

        public static bool CompareSetting(this ConfigurationControl backupConfig, ConfigurationControl config)
        {
            foreach (var propertyInfo in backupConfig.GetType().GetProperties())
            {
                var t1 = propertyInfo.GetValue(backupConfig, null);
                var t2 = propertyInfo.GetValue(config, null);
                // A single section is compared only when both values are non-null sections, so a
                // null on either side is passed over here.
                if (propertyInfo.PropertyType.IsSubclassOf(typeof(ConfigurationSectionBase)))
                {
                    if (t1 is ConfigurationSectionBase configurationSectionBase1 && t2 is ConfigurationSectionBase configurationSectionBase2 && !configurationSectionBase1.Compare(configurationSectionBase2))
                    {
                        return false;
                    }
                }
                else if (propertyInfo.PropertyType.IsGenericType && (propertyInfo.PropertyType.GetGenericTypeDefinition() == typeof(List<>))
                   && propertyInfo.PropertyType.GetGenericArguments()[0].IsSubclassOf(typeof(ConfigurationSectionBase)))
                {
                    var list1 = ((IList)t1).Cast<ConfigurationSectionBase>().ToList();
                    var list2 = ((IList)t2).Cast<ConfigurationSectionBase>().ToList();
                    if (!list1.CompareList(list2))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static bool Compare<T>(this T t, T t1) where T : ConfigurationSectionBase
        {
            foreach (var propertyInfo in t.GetType().GetProperties())
            {
                var old = propertyInfo.GetValue(t, null);
                var @new = propertyInfo.GetValue(t1, null);
                // When either side is null, the property matches only if both are null; a single
                // null returns false.
                if ((old is null || @new is null))
                {
                    if (@new != old)
                    {
                        return false;
                    }

                    continue;
                }

                // A list of types derived from T is compared element-wise only when both are
                // List<ConfigurationSchedule>.
                if (old != null && IsList<T>(old.GetType()) && IsList<T>(@new.GetType())) // check List<ConfigurationSchedule>
                {
                    if (old is List<ConfigurationSchedule> list1 && @new is List<ConfigurationSchedule> list2)
                    {
                        if (!list1.CompareList(list2))
                        {
                            return false;
                        }
                    }
                }

                if (ValidTypes.Contains(propertyInfo.PropertyType) || propertyInfo.PropertyType.IsEnum) // validate type
                {
                    if (old is List<string> list3 && @new is List<string> list4) // check list string
                    {
                        if (!CompareListString(list3, list4))
                        {
                            return false;
                        }
                    }
                    else if (old != null && !@new.Equals(old)) // check another type
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// True only for List&lt;X&gt; where X strictly derives from T; List&lt;T&gt; itself gives
        /// false.
        /// </summary>
        private static bool IsList<T>(Type t)
        {
            if (!t.IsGenericType || t.GetGenericTypeDefinition() != typeof(List<>))
            {
                return false;
            }

            return t.GetGenericArguments()[0].IsSubclassOf(typeof(T));
        }

        public static bool CompareListString(List<string> oldList, List<string> newList)
        {
            if (oldList.Count != newList.Count)
            {
                return false;
            }

            // String == is ordinal and case-sensitive, so "A" and "a" differ.
            return oldList.Zip(newList, (m, n) => n == m).All(n => n);
        }
    }
}

using System;
using System.Windows;
using Umbrella.Common.Data.ConfigurationControl;

namespace Bralenix.Models.Configurations
{
    public static class ConfigurationControlConstants
    {
        /// <summary>
        /// Return the min and max length of configuration input text
        /// If type does not contain ValidationLengthAttribute with corresponding <paramref name="keyName"/>, return (0, 234).
        /// </summary>
        /// <returns> Tuple of min, max length </returns>
        /// <param name="keyName"> Key name </param>
        /// <typeparam name="T"> ConfigurationControl type </typeparam>
        public static (int, int) GetLength<T>(string keyName)
        {
            foreach (var propertyInfo in typeof(T).GetProperties())
            {
                if (propertyInfo.Name == keyName)
                {
                    if (Attribute.GetCustomAttribute(propertyInfo,
                        typeof(ValidationLengthAttribute)) is ValidationLengthAttribute attr)
                    {
                        return (attr.MinLength, attr.MaxLength);
                    }
                }
            }
            return (0, 234);
        }
    }
}

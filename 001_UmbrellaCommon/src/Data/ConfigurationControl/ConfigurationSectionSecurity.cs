using System;
using Newtonsoft.Json;

namespace Umbrella.Common.Data.ConfigurationControl
{
    /// <summary>
    ///     Class ConfigurationSectionSecurity
    /// </summary>
    [Serializable]
    public class ConfigurationSectionSecurity : ConfigurationSectionBase
    {
        /// <summary>
        ///     The is lock password plain assigned.
        /// </summary>
        public bool IslockPasswordPlainAssigned;

        /// <summary>
        ///     Gets the lock password hash.
        /// </summary>
        /// <value>The lock password hash.</value>
        [SectionKey("lock.password")]
        [HashKey]
        [ValidationRegEx(@"^[\x20-\x7E\s]+$")]
        [ValidationLength(1, 255)]
        public string LockPasswordHash { get; private set; }

        /// <summary>
        ///     Checks the and set ini key.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>ConfigurationControlBase.ParseIniFileError.</returns>
        public override ConfigurationControlBase.ParseIniFileError CheckAndSetIniKey(string key, string value)
        {
            // This flag records that the lock password came from the ini file as a plain value
            // rather than being set from a hash in code. It is set before the base call runs, so
            // it stays true even when the base call rejects the value, for example a value of 0 or
            // more than 255 characters, or one containing non-ASCII text.
            if (key == "lock.password") IslockPasswordPlainAssigned = true;

            // Every key, lock.password included, still goes through the base checks, so the length
            // limit and the ASCII pattern apply to the password in the same way as to other keys.
            return base.CheckAndSetIniKey(key, value);
        }
    }
}

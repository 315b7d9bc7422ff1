/*
 * Builds the user-facing text for a ParseIniFileError. MakeMessage picks the pieces for the given
 * error code from the string fields above, adds them to a list in display order, and joins them
 * with no separator. Callers pass errorDetails to name the offending section or key: most cases
 * read only its first element, one reads the first two, and the rest ignore it.
 */
using System;
using System.Collections.Generic;
using Umbrella.Common.Data.ConfigurationControl;

namespace Umbrella.Common.Message
{
    /// <summary>
    /// Stores frequently used strings and messages.
    /// </summary>
    public static class ConfigurationMessage
    {
        /// <summary>
        /// Error code
        /// </summary>
        public static string MessageErrorCode = "Error code:";

        /// <summary>
        /// Duplicated key error
        /// </summary>
        public static string MessageErrorDuplicatedKey = "Duplicate settings found in the INI file.";

        /// <summary>
        /// Duplicated key Name
        /// </summary>
        public static string MessageErrorDuplicatedKeyName = "Duplicated key:";

        /// <summary>
        /// Duplicated the section name error
        /// </summary>
        public static string MessageErrorDuplicatedSection = "Duplicated section error.";

        /// <summary>
        /// Duplicated the section name
        /// </summary>
        public static string MessageErrorDuplicatedSectionName = "Section:";

        /// <summary>
        /// Incorrect key error
        /// </summary>
        public static string MessageErrorIncorrectKey = "Incorrect settings found in the INI file.";

        /// <summary>
        /// Incorrect key Name
        /// </summary>
        public static string MessageErrorIncorrectKeyName = "Incorrect key:";

        /// <summary>
        /// Incorrect the section name error
        /// </summary>
        public static string MessageErrorIncorrectSection = "Incorrect section error.";

        /// <summary>
        /// Incorrect the section name
        /// </summary>
        public static string MessageErrorIncorrectSectionName = "Incorrect section:";

        /// <summary>
        /// setting.ini file not found error
        /// </summary>
        public static string MessageErrorIniNotFound = "The setting.ini file cannot be found.";

        /// <summary>
        /// Internal error
        /// </summary>
        public static string MessageErrorInternal = "Internal error.";

        /// <summary>
        /// Ip setting is invalid
        /// </summary>
        public static string MessageErrorIp = "Incorrect host name or IP address.";

        /// <summary>
        /// Weak key
        /// </summary>
        public static string MessageErrorWeakKey = "The specified key is a known weak DES (Data Encryption Standard) key that cannot be used.";

        /// <summary>
        /// Default setup is loaded
        /// </summary>
        public static string MessageInfoLoadDefaultSetup = "Load default setup.";

        /// <summary>
        /// Make message
        /// </summary>
        /// <param name="errcode">error code</param>
        /// <param name="errorDetails">error detail</param>
        /// <returns>message</returns>
        public static string MakeMessage(ConfigurationControlBase.ParseIniFileError errcode, List<string> errorDetails)
        {
            // Pieces are joined with no separator, so all spacing comes from the newline pieces; a
            // label and the detail after it run together, as in "Incorrect section:Foo".
            var messageList = new List<string>();

            // A code that matches no case leaves the list empty, and the method returns an empty
            // string.
            switch (errcode)
            {
                // Example: errorDetails ["Foo"] gives "Incorrect section error.", two newlines,
                // then "Incorrect section:Foo".
                case ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidSectionDefinition:
                    messageList.Add(MessageErrorIncorrectSection);
                    messageList.Add(Environment.NewLine + Environment.NewLine);
                    messageList.Add(MessageErrorIncorrectSectionName);
                    // errorDetails must not be null here because Count is read. If the list is
                    // empty, the text ends with the bare label. Only the first element is used,
                    // and any others are ignored.
                    if (errorDetails.Count > 0)
                    {
                        messageList.Add(errorDetails[0]);
                    }

                    break;
                // Same layout as the invalid-section case: a headline, a blank line, then the
                // "Section:" label followed by the first detail.
                case ConfigurationControlBase.ParseIniFileError.SyntaxErrorDuplicatedSection:
                    messageList.Add(MessageErrorDuplicatedSection);
                    messageList.Add(Environment.NewLine + Environment.NewLine);
                    messageList.Add(MessageErrorDuplicatedSectionName);
                    if (errorDetails.Count > 0)
                    {
                        messageList.Add(errorDetails[0]);
                    }

                    break;
                case ConfigurationControlBase.ParseIniFileError.SyntaxErrorInvalidKeyDefinition:
                    messageList.Add(MessageErrorIncorrectKey);
                    messageList.Add(Environment.NewLine + Environment.NewLine);
                    messageList.Add(MessageErrorIncorrectKeyName);
                    if (errorDetails.Count > 0)
                    {
                        messageList.Add(errorDetails[0]);
                    }

                    break;
                case ConfigurationControlBase.ParseIniFileError.SyntaxErrorDuplicatedKeyDefinition:
                    messageList.Add(MessageErrorDuplicatedKey);
                    messageList.Add(Environment.NewLine + Environment.NewLine);
                    messageList.Add(MessageErrorDuplicatedKeyName);
                    if (errorDetails.Count > 0)
                    {
                        messageList.Add(errorDetails[0]);
                    }

                    break;
                // errorDetails is never read in this case, so a null list does not fail here. The
                // text ends by telling the user that the default setup is loaded.
                case ConfigurationControlBase.ParseIniFileError.FileNotFound:
                    messageList.Add(MessageErrorIniNotFound);
                    messageList.Add(Environment.NewLine + Environment.NewLine);
                    messageList.Add(MessageInfoLoadDefaultSetup);
                    break;
                // Pairs the duplicated-key headline with the "Section:" label, so the detail shown
                // is a section name, not a key.
                case ConfigurationControlBase.ParseIniFileError.SameContentOfSection:
                    messageList.Add(MessageErrorDuplicatedKey);
                    messageList.Add(Environment.NewLine + Environment.NewLine);
                    messageList.Add(MessageErrorDuplicatedSectionName);
                    if (errorDetails.Count > 0)
                    {
                        messageList.Add(errorDetails[0]);
                    }

                    break;
                // Reads two details: index 0 is the section and index 1 is the key. Example:
                // ["Etc", "x"] gives the headline, a blank line, "Section:[Etc]", a newline, then
                // "Incorrect key:x". A plain "\n" is used here, not Environment.NewLine.
                case ConfigurationControlBase.ParseIniFileError.MissingIndispensableKeyDefinition:
                    messageList.Add(MessageErrorIncorrectKey);
                    messageList.Add(Environment.NewLine + Environment.NewLine);
                    messageList.Add(MessageErrorDuplicatedSectionName);

                    if (errorDetails.Count > 0)
                    {
                        messageList.Add("[" + errorDetails[0] + "]\n");
                    }
                    else
                    {
                        // Keeps "Incorrect key:" on its own line when no section name was given.
                        messageList.Add("\n");
                    }

                    messageList.Add(MessageErrorIncorrectKeyName);
                    // With fewer than two details, the text ends at the "Incorrect key:" label.
                    if (errorDetails.Count > 1)
                    {
                        messageList.Add(errorDetails[1]);
                    }

                    break;
                // The section and both key names are fixed strings, so errorDetails is not read.
                // Each key sits on its own line after the "Incorrect key:" label.
                case ConfigurationControlBase.ParseIniFileError.RangeStartLargerValueThanRangeEnd:
                    messageList.Add(MessageErrorIp);
                    messageList.Add(Environment.NewLine + Environment.NewLine);
                    messageList.Add(MessageErrorDuplicatedSectionName);
                    messageList.Add("[DeviceTarget.IPRange]\n");
                    messageList.Add(MessageErrorIncorrectKeyName);
                    messageList.Add("range.start\n");
                    messageList.Add(MessageErrorIncorrectKeyName);
                    messageList.Add("range.end\n");

                    break;
                // The section and key are also fixed here. The weak-key explanation follows after
                // one extra newline, below the key line.
                case ConfigurationControlBase.ParseIniFileError.SnmpV3WellKnownSimpleDesKeyError:
                    messageList.Add(MessageErrorIncorrectKey);
                    messageList.Add(Environment.NewLine + Environment.NewLine);
                    messageList.Add(MessageErrorDuplicatedSectionName);
                    messageList.Add("[Etc]\n");
                    messageList.Add(MessageErrorIncorrectKeyName);
                    messageList.Add("snmpv3.pri_key\n");
                    messageList.Add(Environment.NewLine);
                    messageList.Add(MessageErrorWeakKey);
                    break;
                // The error code is formatted with the enum's name through string.Format, so the
                // text ends with "Error code: FileIoError". Note the space, which differs from the
                // label-detail joins above.
                case ConfigurationControlBase.ParseIniFileError.FileIoError:
                    messageList.Add(MessageErrorInternal);
                    messageList.Add(Environment.NewLine + Environment.NewLine);
                    messageList.Add(string.Format("{0} {1}", MessageErrorCode, errcode));
                    break;
            }

            // string.Join with an empty separator concatenates the pieces exactly as they were
            // added; an empty list yields an empty string.
            return string.Join(string.Empty, messageList);
        }
    }
}

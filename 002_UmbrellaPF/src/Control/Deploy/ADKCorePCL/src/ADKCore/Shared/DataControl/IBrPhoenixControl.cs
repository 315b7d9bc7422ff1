using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.dpk;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.firmware;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.pjl;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl
{
    /// <summary>Reads of the device's capability document.</summary>
    public interface IBrPhoenixControl
    {
        Task<capabilities.IBrCapabilities> ExecuteGetMfpCapabilities();
    }

    /// <summary>Session-bound transfers to the device: setting packages, PJL and firmware.</summary>
    public interface IBrNewPhoenixControl
    {
        serio.IBrSerioControlConfig GetConfig();
        Task<serio.IBrSessionControl> CreateSessionControl();
        Task ExecuteApplySetting(serio.IBrSessionControl session, BrDPKSettingData applyData);
        Task<BrDPKStatus> ExecuteGetStatus(serio.IBrSessionControl session);
        Task<BrDPKSettingType> ExecuteRetrieveSetting(serio.IBrSessionControl session, BrDPKSettingData applyData, Stream retrievedData);
        Task<BrPjlResponseStatusType> ExecutePjlPortAsync(Stream request, Stream result = null);
        Task<BrFirmwareResponseStatus> ExecuteFirmwarePortAsync(Stream request);
        Task<(bool success, int error_code, string approvalToken)> GetApprovalTokenAsync();
        Task<(bool success, int error_code, string authToken)> PutAzureRegistrationTokenAsync(string approvalToken, string serializedContent);
        Task<(int status, int errorCode)> GetJobStatusAsync(string approvalToken, string authToken);
        Task<(bool success, int statusCode)> DeleteJobIdAsync(string approvalToken, string authToken);
        Task<(bool success, int statusCode)> DeleteApprovalTokenAsync(string approvalToken);
        Task<(int status, int errorCode)> GetRegistrationStatusAsync();
    }

    /// <summary>A failed exchange with the device's web API; the code is the HTTP status when there was one.</summary>
    public class BrPhoenixIOException : serio.BrSerioIOException
    {
        public BrPhoenixIOException(string message)
            : base(message)
        {
        }

        public BrPhoenixIOException(string message, Exception cause)
            : base(message, cause)
        {
        }

        public BrPhoenixIOException(string message, Exception cause, int errorCode)
            : base(message, cause, errorCode)
        {
        }
    }

    public static class BrTool
    {
        /// <summary>The URI with the query parameter key set to value (replaced when it is there).</summary>
        public static Uri Set(Uri uri, string key, string value)
        {
            var builder = new UriBuilder(uri);
            var pairs = builder.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                .Where(p => !p.StartsWith(key + "=", StringComparison.Ordinal))
                .ToList();
            pairs.Add(Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(value ?? string.Empty));
            builder.Query = string.Join("&", pairs);
            return builder.Uri;
        }

        public static T[] GetEnumValues<T>() where T : struct
        {
            return (T[])Enum.GetValues(typeof(T));
        }

        public static T[] GetEnumValuesWithout<T>(T without) where T : struct
        {
            return GetEnumValues<T>().Where(v => !v.Equals(without)).ToArray();
        }

        /// <summary>The value whose name in the table is name; defaultValue when none is.</summary>
        public static T GetEnumFromString<T>(string name, Dictionary<T, string> table, T defaultValue)
        {
            foreach (var pair in table)
            {
                if (string.Equals(pair.Value, name, StringComparison.Ordinal))
                {
                    return pair.Key;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// The one of values whose name in the table is name, else the one whose own name is name
        /// (a "prefix:" of the device's keyword left aside, case ignored); defaultValue when none is.
        /// </summary>
        public static T ConvertStringToEnum<T>(T[] values, T defaultValue, string name, Dictionary<T, string> table) where T : struct
        {
            if (string.IsNullOrEmpty(name))
            {
                return defaultValue;
            }
            var local = name.Substring(name.IndexOf(':') + 1);
            foreach (var value in values)
            {
                if (table.TryGetValue(value, out var text) ? string.Equals(text, name, StringComparison.Ordinal)
                                                            : string.Equals(value.ToString(), local, StringComparison.OrdinalIgnoreCase))
                {
                    return value;
                }
            }
            return defaultValue;
        }
    }
}

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.vcards
{
    /// <summary>The address book (vCard) documents; their XML carries no namespace prefixes.</summary>
    public static class BrVcards
    {
        public static readonly XmlSerializerNamespaces NAMESPACE_DICTIONARY = new XmlSerializerNamespaces();
    }

    public static class BrResponses
    {
        public static readonly XmlSerializerNamespaces NAMESPACE_DICTIONARY = new XmlSerializerNamespaces();
    }
}

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.fax
{
    public static class BrFaxFeed
    {
        public static readonly XmlSerializerNamespaces NAMESPACE_DICTIONARY = new XmlSerializerNamespaces();
    }
}

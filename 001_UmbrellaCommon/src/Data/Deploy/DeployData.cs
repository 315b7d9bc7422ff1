/*
 * Classifies deployment files by extension into DataType kinds, and holds the extension strings
 * and the RetrieveItem numbering.
 */
using System.IO;

namespace Umbrella.Common.Data.Deploy
{
    public static class DeployData
    {
        /// <summary>
        /// The later names are aliases with the same underlying values, so CSV == PlainJson and dpk
        /// == Package compare equal, and ToString on such a value may print either name.
        /// </summary>
        public enum DataType
        {
            NotSet,
            PlainJson,
            Package,
            EncryptedPackage,
            Other,
            // the names 002's deploy engine gives the same kinds
            CSV = PlainJson,
            Archive = Package,
            EDPK = EncryptedPackage,
            RawDataEncrypted = EncryptedPackage,
            // and the setting file editor (011)
            dat = PlainJson,
            dpk = Package,
            edpk = EncryptedPackage,
        }

        public static readonly string EXT_JSON = ".json";
        public static readonly string EXT_DPK = ".dpk";
        public static readonly string EXT_EDPK = ".edpk";
        public static readonly string EXT_LDPK = ".ldpk";
        public static readonly string EXT_ELDPK = ".eldpk";

        public static DataType GetDataType(string file)
        {
            // GetExtension takes only the last extension and returns null only for a null path; a
            // name without an extension gives an empty string, which falls through to Other.
            var ext = Path.GetExtension(file);
            if (ext == null)
                return DataType.Other;

            // The tests run in EDPK, DPK, JSON order and ignore case, e.g. "setting.EDPK" gives
            // EncryptedPackage; EXT_LDPK and EXT_ELDPK are never tested, so those files yield
            // Other.
            if (ext.Equals(EXT_EDPK, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return DataType.EncryptedPackage;
            }
            if (ext.Equals(EXT_DPK, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return DataType.Package;
            }
            if (ext.Equals(EXT_JSON, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return DataType.PlainJson;
            }
            return DataType.Other;
        }

        public enum RetrieveItem
        {
            General = 0,
            AddressBook = 1,
            Display = 2,
            Printer = 3,
            Scan = 4,
            Copy = 5,
            Fax = 6,
            Administrator = 7,
            Network = 8
        }
    }
}

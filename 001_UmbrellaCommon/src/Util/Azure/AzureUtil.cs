/*
 * Holds shared Azure table names and partition keys, plus template rows with placeholders and the
 * JSON notify templates read from the install folder. It also holds helpers that pull a container
 * name out of a SAS URI and encrypt or decrypt table fields. Encryption and decryption both derive
 * the key and IV through GetTableDataKey from the table URI and the row's keys, so a value can
 * only be read back with the same three inputs. File reads and crypto failures are logged and
 * turned into empty results instead of exceptions.
 */
using System;
using System.IO;
using System.Linq;
using Umbrella.Common.Data.Azure;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Log;
using Umbrella.Common.Util;

namespace Umbrella.Common.Util.Azure
{
    public class AzureUtil
    {
        public static readonly string AppIdEdgeClient = "EdgeClient";
        public static readonly string DeviceIdTemplate = "%CUSTOM(DEVICEID)%";
        public static readonly string ProgressRequestTemplate = "%CUSTOM(request)%";
        public static readonly string ProgressProcessingTemplate = "%CUSTOM(processing)%";
        public static readonly string ProgressDoneTemplate = "%CUSTOM(done)%";
        public static readonly string SourceTemplate = "%CUSTOM(SOURCE)%";
        public static readonly string ProgressTemplate = "%CUSTOM(PROGRESS)%";        
        public static readonly string PartitionKeyRegistration = "registration";
        public static readonly string PartitionKeyLog = "log";
        public static readonly string PartitionKeyStatus = "status";
        public static readonly string PartitionKeyInstanttask = "instanttask";
        public static readonly string PartitionKeySettings = "settings";
        public static readonly string PartitionKeyClient = "client";
        public static readonly string PartitionKeyClientProgress = "clientprogress";
        /// <summary>Pictures of device models, one row per model (UpdateTableDeviceImageAsync).</summary>
        public static readonly string PartitionKeyDeviceImage = "deviceimage";
        public static readonly string AppIdClient = "Client";
        public static readonly string PartitionKeyTest = "test";
        public static readonly string RowKeyAzure = "azure";
        public static readonly string NotifyParameterAdd = "add";
        /// <summary>ETag that matches any version of a row (unconditional update or delete).</summary>
        public static readonly string ETagValue = "*";
                
        /// <summary>
        /// Static initializers run in textual order, so these templates must stay below the string
        /// fields they copy, or they would pick up nulls. The JSON templates are read from disk
        /// once, during type initialization; a missing file leaves NotifyParameter empty.
        /// </summary>
        public static BradminTableEntity RegistTemplate = new BradminTableEntity() { PartitionKey = PartitionKeyRegistration, RowKey = DeviceIdTemplate, NotifyParameter = GetTemplateRegistration(), Progress = ProgressTemplate, Source = SourceTemplate };
        public static BradminTableEntity LogTemplate = new BradminTableEntity() { PartitionKey = PartitionKeyLog, RowKey = DeviceIdTemplate, NotifyParameter = GetTemplateLog(), Source = SourceTemplate };
        public static BradminTableEntity StatusTemplate = new BradminTableEntity() { PartitionKey = PartitionKeyStatus, RowKey = DeviceIdTemplate, NotifyParameter = GetTemplateStatus(), Source = SourceTemplate };
        public static BradminTableEntity SettingsTemplate = new BradminTableEntity() { PartitionKey = PartitionKeySettings, RowKey = RowKeyAzure };
        public static BradminTableEntity InstantTaskTemplate = new BradminTableEntity() { PartitionKey = PartitionKeyInstanttask };

        public enum AzureResult
        {
            Success,
            Waiting,
            Error
        }

        /// <summary>
        /// The container (table or blob container) a SAS URI names: the last segment of its path
        /// (used by 002 for log lines).
        /// </summary>
        public static string GetContainerName(string uri)
        {
            return Uri.TryCreate(uri, UriKind.Absolute, out var u) ? u.AbsolutePath.TrimEnd('/').Split('/').Last() : string.Empty;
        }

        public static string GetTemplateLog()
        {
            return ReadAllText("\\template\\Template_Log.json");
        }

        public static string GetTemplateRegistration()
        {
            return ReadAllText("\\template\\Template_Registration.json");
        }

        public static string GetTemplateStatus()
        {
            return ReadAllText("\\template\\Template_Status.json");
        }

        /// <summary>
        /// Encrypts a table field with AES-256-CBC. The key is the table URI (its path, without the
        /// SAS query, which changes when the key is renewed) and the IV comes from the partition and
        /// row key, so each row has its own IV. The result is Base64 text.
        /// </summary>
        public static (bool result, string encryptToBase64Char) EncryptTableData(string plainText, string tableUri, string partitionKey, string rowKey)
        {
            try
            {
                // Any failure, including a malformed tableUri, which throws inside
                // GetTableDataKey, is caught below and returned as (false, empty).
                var (key, iv) = GetTableDataKey(tableUri, partitionKey, rowKey);
                return (true, Convert.ToBase64String(Security.Cryptography.AesEncryptStringToBytes256Cbc(plainText, key, iv)));
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Azure, e.Message);
                return (false, string.Empty);
            }
        }

        /// <summary>
        /// Reverses EncryptTableData; the same table URI, partition key and row key must be given.
        /// </summary>
        public static (bool result, string decryptToBase64Char) DecryptTableData(string base64Text, string tableUri, string partitionKey, string rowKey)
        {
            try
            {
                var (key, iv) = GetTableDataKey(tableUri, partitionKey, rowKey);
                // The second item is the decrypted plain text. Bad Base64, the wrong key inputs or
                // a corrupt cipher text all end up in the catch block below.
                return (true, Security.Cryptography.AesDecryptStringFromBytes256Cbc(Convert.FromBase64String(base64Text), key, iv));
            }
            catch (Exception e)
            {
                Logger.Error(LogCategory.Azure, e.Message);
                return (false, string.Empty);
            }
        }

        private static (byte[] key, byte[] iv) GetTableDataKey(string tableUri, string partitionKey, string rowKey)
        {
            var uri = new Uri(tableUri);
            var key = System.Text.Encoding.UTF8.GetBytes(uri.GetLeftPart(UriPartial.Path));
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                // MD5 always gives 16 bytes, which matches the AES block size needed for a CBC IV.
                // For example, partition "status" and row "dev01" hash the text "status/dev01".
                return (key, md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(partitionKey + "/" + rowKey)));
            }
        }

        private static string ReadAllText(string fpath)
        {
            try
            {
                // exe下の相対パスでのやり取りも吸収する
                string fpathToUpdate = Path.Combine(Path.GetFullPath(AppInfo.GetInstallationFolder(AppInfo.Pro4RegistryPath)) + fpath);
                if (!File.Exists(fpathToUpdate))
                {
                    // Falls back to the same relative path under the current working directory. No
                    // check is made that this file exists; a read failure is caught below.
                    fpathToUpdate = "." + fpath;
                }

                return File.ReadAllText(fpathToUpdate);
            }
            catch(Exception e)
            {                
                Logger.Error(LogCategory.Azure, e.Message);
                // Callers get an empty string rather than an exception, so a missing template
                // shows up only in the Azure log.
                return string.Empty;
            }
        }
    }
}

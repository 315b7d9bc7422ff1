/*
 * Stores and reads customer profile data in a database table through DbManager, with the table
 * created on construction and its name taken from CustomerProfileData's attributes. Reads return
 * the first row the query yields, and writes use a "replace into" built from the object's
 * properties. Saves go ahead only when the settings ini file either parses normally or does not
 * exist. A registry-derived UUID is compared with the stored one and refreshed when they differ.
 * Dispose releases the DbManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbrella.Common.Util;
using Umbrella.Common.Log;
using Umbrella.Common.Data.Log;
using Umbrella.Common.Data.CustomerProfileData;
using Umbrella.Common.ServiceSetting;
using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.ConfigurationControl;
using Umbrella.DataService.DbManager;

namespace Umbrella.DataService.CustomerProfileDataManager
{
    /// <summary>
    /// 取扱い先情報管理
    /// </summary>
    public class CustomerProfileDataManager : IDisposable
    {
        /// <summary>
        /// Cached once in the constructor and concatenated into every SQL statement below.
        /// </summary>
        private readonly string _tableName;
        private readonly DbManager.DbManager _db;

        /// <summary>
        /// A null or empty dataSourcePath falls back to AppInfo.DbFileName; CreateTable runs before
        /// any query so later reads find the table.
        /// </summary>
        public CustomerProfileDataManager(string dataSourcePath = null, string password = null)
        {
            var datasourceFile = AppInfo.DbFileName;
            if (!string.IsNullOrEmpty(dataSourcePath))
            {
                datasourceFile = dataSourcePath;
            }
            _db = new DbManager.DbManager(datasourceFile, password);
            _db.CreateTable<CustomerProfileData>();
            _tableName = DbAttribute.GetTableName<CustomerProfileData>();
        }

        ~CustomerProfileDataManager()
        {
            // Passing false leaves the managed DbManager alone during finalization.
            Dispose(false);
        }

        /// <summary>
        /// IDisposable.Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _db?.Dispose();
            }
        }

        /// <summary>
        /// Gets CustomerProfileData
        /// </summary>
        public CustomerProfileData GetCustomerProfileData()
        {
            // Every row is loaded, but only the first is returned; an empty table gives null.
            var data = _db.GetAll<CustomerProfileData>().ToList();
            if (data.Count > 0)
            {
                return data[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// CustmerProfileData　を追加
        /// </summary>
        public void AddCustomerProfileData(CustomerProfileData data)
        {
            //出力ファイルが作成されていることを確認する。（正常に出力されていれば、ResultCode== NO_ERROR  or ERR_FILE_NOT_EXIST）
            var (iniFileError, confData, data1) = ServiceSettingManager.GetSettingData(AppInfo.GetSettingIniPath(AppInfo.Pro4RegistrySubPath, AppInfo.UserFolderName));
            // Any other parse result skips the save silently, with no exception or log, so callers
            // cannot tell the write was dropped.
            if (iniFileError != ConfigurationControlBase.ParseIniFileError.Normal 
                && iniFileError != ConfigurationControlBase.ParseIniFileError.FileNotFound)
            {
                return;
            }

            var properties = typeof(CustomerProfileData).GetProperties();
            // The final argument is passed as true; "replace into" overwrites a row with the same
            // key or inserts a new one.
            var insertData = DbAttribute.MakeInsertDataFromAttribute(properties, data, true);
            var sql = "replace into " + _tableName + " " + insertData;
            _db.Execute(new List<string>(){sql});

            return;
        }

        /// <summary>
        /// CustmerProfileData　を削除
        /// </summary>
        public void DeleteCustomerProfileData()
        {
            // With no stored row, the id of a newly constructed object is used in the delete
            // instead.
            var data = GetCustomerProfileData() ?? new CustomerProfileData();
            var sql = "delete from " + _tableName + " where CustomerProfileDataId = " + data.CustomerProfileDataId;
            _db.Execute(new List<string>(){sql});

            return;
        }

        /// <summary>
        /// debug用
        /// 取扱い先情報設定情報を登録
        /// </summary>
        public void SetCustomerInputData(bool isAccept, IndustryType info1, CompanySize info2, List<ReasonForUsing> info3)
        {
            // Starting from the stored row keeps any fields this method does not set.
            var data = GetCustomerProfileData() ?? new CustomerProfileData();

            data.IsAcceptShareInformation = isAccept;
            data.SelectedIndustryType = info1;
            data.SelectedCompanySize = info2;
            // A null list is stored as the single reason None.
            data.SelectedReasonForUsing = info3 ?? new List<ReasonForUsing>() { ReasonForUsing.None };
            
            // The check returns null when no row is stored and false on a mismatch, and both
            // refresh the UUID; it throws if the current UUID is empty.
            if (CompareCustomerRegistryUuid() != true)
            {
                data.CustomerRegistryUuid = AppInfo.GetCustomerRegistryUuid(AppInfo.Pro4RegistryPath);
            }
            
            // The save may still be skipped by the ini file check in AddCustomerProfileData.
            AddCustomerProfileData(data);
        }

        /// <summary>
        /// ネットワークインターフェイスカードIDとマシン名をを作成して、DBに更新
        /// </summary>
        public void ResetCustomerRegistryUuid()
        {
            var data = GetCustomerProfileData() ?? new CustomerProfileData();
            // Unlike SetCustomerInputData, the UUID is replaced without comparing it first.
            data.CustomerRegistryUuid = AppInfo.GetCustomerRegistryUuid(AppInfo.Pro4RegistryPath);
            AddCustomerProfileData(data);
        }
        
        /// <summary>
        /// DBに登録済みのUUIDと現在のUUIDを比較
        /// </summary>
        public bool? CompareCustomerRegistryUuid()
        {
            var data = GetCustomerProfileData();
            if (data == null)
            {
                // Null means nothing is stored yet, which differs from false, a stored UUID that
                // does not match.
                return null;
            }
            
            var newCustomerRegistryUuid = AppInfo.GetCustomerRegistryUuid(AppInfo.Pro4RegistryPath);
            // An empty current UUID is logged and thrown rather than treated as a mismatch.
            if (String.IsNullOrEmpty(newCustomerRegistryUuid))
            {
                Logger.Error(LogCategory.System, "Not Customer found Registry Uuid");
                throw new Exception("Not found Customer Registry Uuid");
            }

            return data.CustomerRegistryUuid == newCustomerRegistryUuid;
        }
    }
}

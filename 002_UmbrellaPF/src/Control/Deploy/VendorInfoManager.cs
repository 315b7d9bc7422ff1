/*
 * Loads a vendor list once, in the static constructor, from an encrypted vendor.bin file in the
 * config directory, and answers lookups against that list. The file is decrypted with FilePackager
 * using a fixed password, decoded as UTF-8 and deserialized from JSON into VendorInfo records. If
 * the file is absent, the list stays empty, so each query returns null, false or its input
 * unchanged. The matching methods scan the list in order and return on the first hit, while
 * ReplaceInfo applies every record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Umbrella.Common.Util.Deploy;

namespace Umbrella.PF.Control.Deploy
{
  public static class VendorInfoManager
  {
    private static readonly string OemDataPath = SettingUtils.GetBaseDirectory() + SettingUtils.CONFIGDIR_NAME + Path.DirectorySeparatorChar + "vendor.bin";
    [DataMember(Name = "oem_list")]
    private static List<VendorInfo> VendorInfoList { get; set; } = new List<VendorInfo>();
    private static readonly string VENDOR_KEY;

    static VendorInfoManager()
    {
      VENDOR_KEY = "<VENDOR_KEY>";
      // If the file is missing, the list stays empty rather than causing an error.
      if (File.Exists(OemDataPath))
      {
        SetVendorInfoList();
      }
    }

    private static void SetVendorInfoList()
    {
      try
      {
        var fileData = File.ReadAllBytes(OemDataPath);
        var jsonStr = FilePackager.DecryptEdpkData(fileData, new FilePackager.EncryptInfo(FilePackager.Model.Specified)
        {
          Password = VENDOR_KEY
        });
        VendorInfoList = LoadOemRecords(Encoding.GetEncoding("utf-8").GetString(jsonStr));
      }
      catch (Exception ex)
      {
        // Any read, decrypt or parse failure is wrapped in this exception; thrown from the static
        // constructor, it surfaces as a TypeInitializationException and the type becomes unusable.
        throw new Exception("Invalid vendor file has been passed.", ex);
      }
    }

    private static List<VendorInfo> LoadOemRecords(string jsonStr)
    {
      return Newtonsoft.Json.JsonConvert.DeserializeObject<List<VendorInfo>>(jsonStr);
    }

    public static string GetSchemaName(string modelName)
    {
      foreach (var info in VendorInfoList)
      {
        // The match is a case-sensitive substring test, so a model name "ABC-100" matches a record
        // named "ABC", and the first such record's schema wins.
        if (modelName.Contains(info.Name))
        {
          return info.Schema;
        }
      }
      return null;
    }

    public static bool IsDeploySupportedOemDevice(string manufacturer, int schemaVersion)
    {
      foreach (var device in VendorInfoList)
      {
        // The name comparison ignores case, but any schemaVersion of zero or below makes the
        // result false regardless of the name.
        if (manufacturer.ToLower().Contains(device.Name.ToLower()) && schemaVersion > 0)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Gets whether vendor name is included or not
    /// </summary>
    /// <param name="modelName">Model name</param>
    public static bool IsVendorNameContains(string modelName)
    {
      foreach (var device in VendorInfoList)
      {
        if (modelName.ToLower().Contains(device.Name.ToLower()))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Gets whether vendor id is included or not
    /// </summary>
    /// <param name="vendorId">Vendor id</param>
    public static bool IsVendorIdContains(int vendorId)
    {
      foreach (var device in VendorInfoList)
      {
        // The null check skips records that have no vendor ID.
        if (device.VendorId != null && device.VendorId == vendorId)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Replace OEM info to Phoenix info
    /// </summary>
    /// <param name="str">string to replace</param>
    public static string ReplaceInfo(string str)
    {
      foreach (var device in VendorInfoList)
      {
        // For each record, that record's three Phoenix keys are replaced in turn with fixed schema
        // URIs, and the output of one record feeds into the next.
        str = str
          .Replace(device.PhoenixBdi, "http://schemas.vendor.example/mfc/controller/phx/2013/04/deviceinfoschemakeywords")
          .Replace(device.PhoenixBa, "http://schemas.vendor.example/mfc/controller/phx/2013/04/addressbookschemakeywords")
          .Replace(device.PhoenixFax, "http://schemas.vendor.example/mfc/controller/phx/2013/04/faxschemakeywords");
      }
      return str;
    }
  }
}

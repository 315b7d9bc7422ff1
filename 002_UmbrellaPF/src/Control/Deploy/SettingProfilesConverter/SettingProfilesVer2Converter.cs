/*
 * Supplies the sixteen-column layout for the shared CSV converter. It keeps every Ver1 field and
 * adds IPAddress, PasswordProtected, IsSettingFileJson and four Extra columns, with the array
 * order setting the header titles and the column indexes.
 */
using System.Collections.Generic;
using Umbrella.PF.Control.Deploy.SettingProfilesConverter.Common;
using Umbrella.PF.Control.Deploy.SettingProfilesConverter.SettingFileLabelConverter;

namespace Umbrella.PF.Control.Deploy.SettingProfilesConverter
{
    internal class SettingProfilesVer2Converter : SettingProfilesConverterCommon
    {
        protected override IEnumerable<CsvLabelType> GetCSVLabels()
        {
            // PasswordProtected lands at index 6, the cell the base class's header spelling
            // correction looks at, and SettingFilePath moves to index 9.
            return new CsvLabelType[]
                {
                    CsvLabelType.ModelName,
                    CsvLabelType.SerialNumber,
                    CsvLabelType.ConnectionInterface,
                    CsvLabelType.MACAddressOrVendorID,
                    CsvLabelType.NodeNameOrProductID,
                    CsvLabelType.IPAddress,
                    CsvLabelType.PasswordProtected,
                    CsvLabelType.DevicePassword,
                    CsvLabelType.JsonSchemaVersion,
                    CsvLabelType.SettingFilePath,
                    CsvLabelType.SettingFilePassword,
                    CsvLabelType.IsSettingFileJson,
                    CsvLabelType.ExtraLanNodeName,
                    CsvLabelType.ExtraWLanNodeName,
                    CsvLabelType.ExtraLocation,
                    CsvLabelType.ExtraContact,
                };
        }
    }
}

/*
 * Supplies the nine-column layout for the shared CSV converter; the array order fixes both the
 * header titles expected and written and the column index of every field.
 */
using System.Collections.Generic;
using Umbrella.PF.Control.Deploy.SettingProfilesConverter.Common;
using Umbrella.PF.Control.Deploy.SettingProfilesConverter.SettingFileLabelConverter;

namespace Umbrella.PF.Control.Deploy.SettingProfilesConverter
{
    internal class SettingProfilesVer1Converter : SettingProfilesConverterCommon
    {
        protected override IEnumerable<CsvLabelType> GetCSVLabels()
        {
            // Unlike Ver2, there is no IPAddress or PasswordProtected column here, and
            // SettingFilePath sits at index 5.
            return new []
            {
                CsvLabelType.ModelName,
                CsvLabelType.SerialNumber,
                CsvLabelType.ConnectionInterface,
                CsvLabelType.MACAddressOrVendorID,
                CsvLabelType.NodeNameOrProductID,
                CsvLabelType.SettingFilePath,
                CsvLabelType.DevicePassword,
                CsvLabelType.JsonSchemaVersion,
                CsvLabelType.SettingFilePassword,
            };
        }
    }
}

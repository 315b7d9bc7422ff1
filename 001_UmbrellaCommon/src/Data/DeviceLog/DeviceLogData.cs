using CsvHelper.Configuration.Attributes;

using System;
using System.ComponentModel.DataAnnotations.Schema;

using Umbrella.Common.Data.Db;
using Umbrella.Common.Data.Device;

namespace Umbrella.Common.Data.DeviceLog
{
    /// <summary>
    /// DeviceLog all logger-related items
    /// </summary>
    [Table("DeviceLog")]
    public class DeviceLogData
    {
#pragma warning disable IDE1006  //private field must start with '_'
        /// <summary>
        /// Device Model Type
        /// </summary>
        [NotMapped]
        public ModelType ModelType { get; set; } = ModelType.Unknown;

        /// <summary>
        /// When the edge client wrote this log into the Azure table (used by 002: the
        /// newest row of a device wins when logs are merged).
        /// </summary>
        [NotMapped]
        public DateTimeOffset AzureTimeStamp { get; set; }
        /// <summary>
        /// Device Name
        /// </summary>
        [Name("sys_name")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// Device Type
        /// </summary>
        [Name("sys_modelname")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DeviceType { get; set; } = string.Empty;
        /// <summary>
        /// Device IP address
        /// </summary>
        [Name("ipaddress")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string IpAddress { get; set; } = string.Empty;
        /// <summary>
        /// Device location
        /// </summary>
        [Name("sys_location")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Location { get; set; } = string.Empty;
        /// <summary>
        /// Device contact
        /// </summary>
        [Name("sys_contact")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Contact { get; set; } = string.Empty;
        /// <summary>
        /// Device Serial Number
        /// </summary>
        [Name("serial_number")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string SerialNumber { get; set; } = string.Empty;
        /// <summary>
        /// Device rom information
        /// </summary>
        [Name("rom_version")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string RomVersion { get; set; } = string.Empty;
        /// <summary>
        /// Device MAC Address
        /// </summary>
        [Name("macaddress")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string MacAddress { get; set; } = string.Empty;
        /// <summary>
        /// Device Saved Status 1
        /// </summary>
        [Name("status_string1")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Status1 { get; set; } = string.Empty;
        /// <summary>
        /// Device Saved Status 2
        /// </summary>
        [Name("status_string2")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Status2 { get; set; } = string.Empty;
        /// <summary>
        /// Device Saved Status 3
        /// </summary>
        [Name("status_string3")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Status3 { get; set; } = string.Empty;
        /// <summary>
        /// Device Saved Status 4
        /// </summary>
        [Name("status_string4")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Status4 { get; set; } = string.Empty;
        /// <summary>
        /// Device Saved Status 5
        /// </summary>
        [Name("status_string5")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Status5 { get; set; } = string.Empty;
        /// <summary>
        /// Device Saved Status 6
        /// </summary>
        [Name("status_string6")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Status6 { get; set; } = string.Empty;
        /// <summary>
        /// Device Saved Status 7
        /// </summary>
        [Name("status_string7")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Status7 { get; set; } = string.Empty;
        /// <summary>
        /// Device Saved Status 8
        /// </summary>
        [Name("status_string8")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Status8 { get; set; } = string.Empty;
        /// <summary>
        /// Device Saved Status 9
        /// </summary>
        [Name("status_string9")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Status9 { get; set; } = string.Empty;
        /// <summary>
        /// Device Saved Status 10
        /// </summary>
        [Name("status_string10")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string Status10 { get; set; } = string.Empty;
        /// <summary>
        /// Error History 1
        /// </summary>
        [Name("errorhistory1")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ErrorHistory1 { get; set; } = string.Empty;
        /// <summary>
        /// Error History 2
        /// </summary>
        [Name("errorhistory2")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ErrorHistory2 { get; set; } = string.Empty;
        /// <summary>
        /// Error History 3
        /// </summary>
        [Name("errorhistory3")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ErrorHistory3 { get; set; } = string.Empty;
        /// <summary>
        /// Error History 4
        /// </summary>
        [Name("errorhistory4")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ErrorHistory4 { get; set; } = string.Empty;
        /// <summary>
        /// Error History 5
        /// </summary>
        [Name("errorhistory5")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ErrorHistory5 { get; set; } = string.Empty;
        /// <summary>
        /// Error History 6
        /// </summary>
        [Name("errorhistory6")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ErrorHistory6 { get; set; } = string.Empty;
        /// <summary>
        /// Error History 7
        /// </summary>
        [Name("errorhistory7")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ErrorHistory7 { get; set; } = string.Empty;
        /// <summary>
        /// Error History 8
        /// </summary>
        [Name("errorhistory8")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ErrorHistory8 { get; set; } = string.Empty;
        /// <summary>
        /// Error History 9
        /// </summary>
        [Name("errorhistory9")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ErrorHistory9 { get; set; } = string.Empty;
        /// <summary>
        /// Error History 10
        /// </summary>
        [Name("errorhistory10")]
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ErrorHistory10 { get; set; } = string.Empty;
#pragma warning restore IDE1006  //private field must start with '_'

        /// <summary>
        /// Default Constructor
        /// </summary>
        public DeviceLogData()
        {
        }
        /// <summary>
        /// Constructor with machineid, profileid, modeltype
        /// </summary>
        /// <param name="machineId"></param>
        /// <param name="profileId"></param>
        /// <param name="modelType"></param>
        public DeviceLogData(string machineId, string profileId, ModelType modelType)
        {
            // MachineId and ProfileId get no default value, unlike the text columns above that
            // start as an empty string. After the parameterless constructor they stay null until
            // set, so any code that reads them must handle null. This constructor stores whatever
            // it is given without checking it, so null or empty arguments are kept as they are.
            MachineId = machineId;
            // ProfileId is stored as text next to MachineId. The two, together with SessionId, are
            // the only identity columns that the CSV header names do not fill. The caller has to
            // supply them, here or later through the setters.
            ProfileId = profileId;
            // ModelType is marked NotMapped, so the value given here lives only on this object. It
            // is not written to the DeviceLog table. A record read back from the database comes
            // back as ModelType.Unknown unless the caller sets it again.
            ModelType = modelType;
        }

        /// <summary>
        /// Database Id
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeIntegerPrimaryKey)]
        public int? Id { get; set; }
        /// <summary>
        /// MachineId of device
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string MachineId { get; set; }
        /// <summary>
        /// SessionId of Device Data
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int SessionId { get; set; }
        /// <summary>
        /// Profile Id of data
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string ProfileId { get; set; }

        /// <summary>
        /// Create date of Device Log
        /// </summary>
        [NotMapped]
        public DateTimeOffset CreateDate { get; set; }

        /// <summary>
        /// Create date text format
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string CreateDateString
        {
            // The stored text comes from DateTimeOffset.ToString with the invariant culture and no
            // format string, which gives the general pattern with the offset added. That pattern
            // keeps whole seconds only, so any fractional seconds in CreateDate are dropped when
            // the record is saved, and the value read back can differ from the one written. The
            // invariant culture keeps the text the same on every machine, whatever its regional
            // settings. That matters because the setter below parses it with the same culture. If
            // the two cultures ever differ, day and month can swap or parsing can fail. A
            // CreateDate that was never assigned is default(DateTimeOffset), which equals
            // DateTimeOffset.MinValue, and it is still written out as a normal date string, not as
            // an empty column.
            get => CreateDate.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Parsing uses the invariant culture to match the getter above, so text this class
            // wrote reads back to the same instant, apart from the dropped sub-second part. Text
            // that cannot be parsed, including null or an empty column, never throws. It sets
            // CreateDate to DateTimeOffset.MinValue. Because an unset CreateDate is also MinValue,
            // a bad stored value cannot be told apart from one that was never set. With
            // DateTimeStyles.None, text that carries no offset is read as local time of the
            // machine doing the parsing, so the same stored string can yield different instants on
            // hosts in different time zones. Text written by the getter always includes an offset,
            // so this case only arises for values from elsewhere.
            set => CreateDate = DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTimeOffset result) ? result : DateTimeOffset.MinValue;
        }

        //Date information only from csv
        /// <summary>
        /// Date only from csv file
        /// </summary>
        [Name("date")]
        [NotMapped]
        public DateTimeOffset Date { get; set; }

        /// <summary>
        /// Date only from csv file, text format
        /// </summary>
        [Db(DbAttribute.DbAttributeType.DbTypeText)]
        public string DateString
        {
            // DateString mirrors Date for storage, because Date itself is NotMapped and only the
            // text form reaches the DeviceLog table. The same invariant general pattern is used as
            // for CreateDateString, so seconds survive but fractions of a second are lost. When
            // the CSV column is absent or was never read, Date keeps its default of
            // DateTimeOffset.MinValue and that value is written as text like any other date.
            get => Date.ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Date is filled from the CSV "date" column, and this setter refills it when a row is
            // loaded from the database. Any text that TryParse rejects, including null or empty,
            // turns into DateTimeOffset.MinValue without an exception, so a failed parse looks the
            // same as a row with no date. Text without an offset is taken as local time of the
            // current machine, because DateTimeStyles.None is passed. The invariant culture here
            // must stay matched with the getter above, or the stored strings stop reading back to
            // the same value.
            set => Date = DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTimeOffset result) ? result : DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Error of CONNECTION_ERROR column in csv
        /// </summary>
        [Name("CONNECTION_ERROR")]
        [Db(DbAttribute.DbAttributeType.DbTypeBool)]
        public bool ConnectionError { get; set; }

        //TotalPageCount
        /// <summary>
        /// Total Page Count
        /// </summary>
        [Name("page_count")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPageCount { get; set; }
        /// <summary>
        /// Total Page Count Color
        /// </summary>
        [Name("color_page_count")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ColorPageCount { get; set; }
        /// <summary>
        /// Total Page Count Monochrome
        /// </summary>
        [Name("mono_page_count")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? MonochromePageCount { get; set; }
        /// <summary>
        /// Total 2 Sided Print Count. 2 Page is counted.
        /// </summary>
        [Name("total_duplex_print_count")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? Total2SidedPrintCount { get; set; }
        /// <summary>
        /// Total CutCount to paper
        /// </summary>
        [Name("cutcount")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalCutCount { get; set; }
        /// <summary>
        /// Total Full Count to paper
        /// </summary>
        [Name("full_cutcount")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalFullCutCount { get; set; }
        /// <summary>
        /// Total Half Cut Count to paper
        /// </summary>
        [Name("Halfcutcount")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalHalfCutCount { get; set; }
        /// <summary>
        /// Total Print Length
        /// </summary>
        [Name("PrintLength")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPrintLength { get; set; }
        /// <summary>
        /// Total Page Printed in fax mode
        /// </summary>
        [Name("total_pages_printed_fax")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedFax { get; set; }
        /// <summary>
        /// Total Color Page Printed in fax mode
        /// </summary>
        [Name("total_pages_printed_color_fax")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedColorFax { get; set; }
        /// <summary>
        /// Total Monochrome Page printed in fax mode
        /// </summary>
        [Name("total_pages_printed_mono_fax")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedMonochromeFax { get; set; }
        /// <summary>
        /// Total Page printed in fax mode, both facing printing is counted as 2 printed pages.
        /// </summary>
        [Name("total_pages_printed_2_sided_fax")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrinted2SidedFax { get; set; }
        /// <summary>
        /// Total Page printed in copy mode.
        /// </summary>
        [Name("total_pages_printed_copy")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedCopy { get; set; }
        /// <summary>
        /// Total Color Page printed in copy mode.
        /// </summary>
        [Name("total_pages_printed_color_copy")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedColorCopy { get; set; }
        /// <summary>
        /// Total Monochrome Page printed in copy mode.
        /// </summary>
        [Name("total_pages_printed_mono_copy")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedMonochromeCopy { get; set; }
        /// <summary>
        /// Total Page printed in copy mode, count both sided pages.
        /// </summary>
        [Name("total_pages_printed_2_sided_copy")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrinted2SidedCopy { get; set; }
        /// <summary>
        /// Total Color Page printed in copy mode, count both sided pages.
        /// </summary>
        [Name("total_pages_printed_color_2_sided_copy")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedColor2SidedCopy { get; set; }
        /// <summary>
        /// Total Monochrome Page printed in copy mode, count both sided pages.
        /// </summary>
        [Name("total_pages_printed_mono_2_sided_copy")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedMonochrome2SidedCopy { get; set; }
        /// <summary>
        /// Total Page Printed in pc-print mode.
        /// </summary>
        [Name("total_pages_printed_pc_print")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedPcPrint { get; set; }
        /// <summary>
        /// Total Color Page Printed in pc-print mode.
        /// </summary>
        [Name("total_pages_printed_color_pc_print")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedColorPcPrint { get; set; }
        /// <summary>
        /// Total Monochrome Page printed in pc-print mode.
        /// </summary>
        [Name("total_pages_printed_mono_pc_print")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedMonochromePcPrint { get; set; }
        /// <summary>
        /// Total Page printed in pc-print mode, count both sided pages.
        /// </summary>
        [Name("total_pages_printed_2_sided_pc_print")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrinted2SidedPcPrint { get; set; }
        /// <summary>
        /// Total Color Page printed in pc-print mode, count both sided pages.
        /// </summary>
        [Name("total_pages_printed_color_2_sided_pc_print")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedColor2SidedPcPrint { get; set; }
        /// <summary>
        /// Total Monochrome Page printed in pc-print mode, count both sided pages.
        /// </summary>
        [Name("total_pages_printed_mono_2_sided_pc_print")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedMonochrome2SidedPcPrint { get; set; }
        /// <summary>
        /// Total Page Printed in other printed pages.
        /// </summary>
        [Name("total_pages_printed_other_print")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedOtherPrint { get; set; }
        /// <summary>
        /// Total Color Page Printed in other printed pages.
        /// </summary>
        [Name("total_pages_printed_color_other_print")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedColorOtherPrint { get; set; }
        /// <summary>
        /// Total Monochrome Page printed in other printed pages.
        /// </summary>
        [Name("total_pages_printed_mono_other_print")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedMonochromeOtherPrint { get; set; }
        /// <summary>
        /// Total Page printed in other printed pages, count both sided pages.
        /// </summary>
        [Name("total_pages_printed_2_sided_other_print")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrinted2SidedOtherPrint { get; set; }
        /// <summary>
        /// Total Color Page printed in other printed pages, count both sided pages.
        /// </summary>
        [Name("total_pages_printed_color_2_sided_other_print")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedColor2SidedOtherPrint { get; set; }
        /// <summary>
        /// Total Monochrome Page printed in other printed pages, count both sided pages.
        /// </summary>
        [Name("total_pages_printed_mono_2_sided_other_print")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesPrintedMonochrome2SidedOtherPrint { get; set; }
        /// <summary>
        /// Total Page Scanned
        /// </summary>
        [Name("total_pages_scanned")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesScanned { get; set; }
        /// <summary>
        /// Total Page Scanned in ADF 1 sided mode
        /// </summary>
        [Name("total_pages_scanned_adf_1_sided")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesScannedAdf1Sided { get; set; }
        /// <summary>
        /// Total Page Scanned in ADF 2 sided mode
        /// </summary>
        [Name("total_pages_scanned_adf_2_sided")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesScannedAdf2Sided { get; set; }
        /// <summary>
        /// Total Page scanned in flat bed mode
        /// </summary>
        [Name("total_pages_scanned_flatbed")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? TotalPagesScannedFlatbed { get; set; }
        //Print A4 Letter page count
        /// <summary>
        /// Total Page Count Letter and A4 size only
        /// </summary>
        [Name("print_page_count_a4_letter")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PrintPageCountA4Letter { get; set; }
        //Print Legal and Folio page count
        /// <summary>
        /// Left Break terminal for Legal/Folio size
        /// </summary>
        [Name("print_page_count_legal_folio")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PrintPageCountLegalFolio { get; set; }
        //Print B5 and Executive page count
        /// <summary>
        /// Left Break terminal for B5/Executive size. 
        /// </summary>
        [Name("print_page_count_b5_exe")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PrintPageCountB5Exe { get; set; }
        //Print Envelopes page count
        /// <summary>
        /// Left Break terminal for envelopes.
        /// </summary>
        [Name("print_page_count_envelopes")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PrintPageCountEnvelopes { get; set; }
        //Print A5 A5L page count
        /// <summary>
        /// Left Break terminal for A5/A5L sized media
        /// </summary>
        [Name("print_page_count_a5_a5l")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PrintPageCountA5A5L { get; set; }
        //Print others page count
        /// <summary>
        /// Left Break terminal for media other than above
        /// </summary>
        [Name("print_page_count_others")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PrintPageCountOthers { get; set; }
        //Print A3 LedgerMonochrome page count
        /// <summary>
        /// Left Break terminal for A3/Ledger sized monochrome media
        /// </summary>
        [Name("print_page_count_a3_ledger_mono")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PrintPageCountA3LedgerMonochrome { get; set; }
        //Print A3 LedgerColor page count
        /// <summary>
        /// Left Break terminal for A3/Ledger sized color media
        /// </summary>
        [Name("print_page_count_a3_ledger_color")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PrintPageCountA3LedgerColor { get; set; }
        //Print other size Monochrome page count
        /// <summary>
        /// Left Break terminal for sizes other than above, the both sided pages are counted as 2 pages.
        /// </summary>
        [Name("print_page_count_other_size_mono")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PrintPageCountOtherSizeMonochrome { get; set; }
        //Print other size Color page count
        /// <summary>
        /// Left Break terminal for sizes other than above, the both sided pages are counted as 2 pages.
        /// </summary>
        [Name("print_page_count_other_size_color")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PrintPageCountOtherSizeColor { get; set; }
        //Finishing Count Staple
        /// <summary>
        /// Finishing Count Staple
        /// </summary>
        [Name("finishing_count_staple")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? FinishingCountStaple { get; set; }
        //Finishing Count Offset
        /// <summary>
        /// Left Break terminal finishing count offset
        /// </summary>
        [Name("finishing_count_offset")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? FinishingCountOffset { get; set; }
        /// <summary>
        /// Left Break terminal remaining life drum unit
        /// </summary>
        [Name("remain_drumunit")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumUnitRemainingLife { get; set; }
        /// <summary>
        /// Left Break terminal remaining life drum black
        /// </summary>
        [Name("remain_drumunit_black")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumUnitBlackRemainingLife { get; set; }
        /// <summary>
        /// Left Break terminal remaining life drum cyan
        /// </summary>
        [Name("remain_drumunit_cyan")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumUnitCyanRemainingLife { get; set; }
        /// <summary>
        /// Left Break terminal remaining life drum magenta
        /// </summary>
        [Name("remain_drumunit_magenta")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumUnitMagentaRemainingLife { get; set; }
        /// <summary>
        /// Left Break terminal remaining life drum yellow
        /// </summary>
        [Name("remain_drumunit_yellow")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumUnitYellowRemainingLife { get; set; }
        /// <summary>
        /// Left Break terminal remaining life paper feed kit 1
        /// </summary>
        [Name("remain_pfkit1")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PaperFeedingKit1RemainingLife { get; set; }
        /// <summary>
        /// Left Break terminal remaining life paper feed kit 2
        /// </summary>
        [Name("remain_pfkit2")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PaperFeedingKit2RemainingLife { get; set; }
        /// <summary>
        /// Left Break terminal remaining life paper feed kit 3
        /// </summary>
        [Name("remain_pfkit3")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PaperFeedingKit3RemainingLife { get; set; }
        /// <summary>
        /// Left Break terminal remaining life paper feed kit 4
        /// </summary>
        [Name("remain_pfkit4")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PaperFeedingKit4RemainingLife { get; set; }
        /// <summary>
        /// Left Break terminal remaining life paper feed kit 5
        /// </summary>
        [Name("remain_pfkit5")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PaperFeedingKit5RemainingLife { get; set; }
        /// <summary>
        /// Left Break terminal remaining life paper feed kit Mp
        /// </summary>
        [Name("remain_pfkitmp")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PaperFeedingKitMpRemainingLife { get; set; }
        /// <summary>
        /// Left Break terminal remaining life fuser unit
        /// </summary>
        [Name("remain_fuserunit")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? FuserUnitRemainingLife { get; set; }
        /// <summary>
        /// Left Break terminal remaining life belt unit
        /// </summary>
        [Name("remain_beltunit")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? BeltUnitRemainingLife { get; set; }
        //Remaining Laser unit remaining life
        /// <summary>
        /// Left Break terminal remaining life Laser unit
        /// </summary>
        [Name("remain_Laserunit")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? LaserUnitRemainingLife { get; set; }
        //Remaining Pick up roller remaining life
        /// <summary>
        /// Left Break terminal pickup roller remaining life
        /// </summary>
        [Name("remain_pickup_roller")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PickupRollerRemainingLife { get; set; }
        //Remaining Separation pad remaining life
        /// <summary>
        /// Left Break terminal separation pad remaining life
        /// </summary>
        [Name("remain_separation_pad")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? SeparationPadRemainingLife { get; set; }
        //Remaining Reverse roller remaining life
        /// <summary>
        /// Left Break terminal reverse roller remaining life
        /// </summary>
        [Name("remain_reverse_roller")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ReverseRollerRemainingLife { get; set; }
        /// <summary>
        /// The number of used drum unit
        /// </summary>
        [Name("drum_count")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumCount { get; set; }
        //Drum Count BK
        /// <summary>
        /// The number of used drum unit BK tonner
        /// </summary>
        [Name("drum_count_bk")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumCountBlack { get; set; }
        //Drum Count C
        /// <summary>
        /// The number of used drum unit cyan tonner
        /// </summary>
        [Name("drum_count_c")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumCountCyan { get; set; }
        //Drum Count M
        /// <summary>
        /// The number of used drum unit magenta tonner
        /// </summary>
        [Name("drum_count_m")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumCountMagenta { get; set; }
        //Drum Count Y
        /// <summary>
        /// The number of used drum unit yellow tonner
        /// </summary>
        [Name("drum_count_y")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumCountYellow { get; set; }
        //Replace toner black count
        /// <summary>
        /// The number of replacement of black toner
        /// </summary>
        [Name("replace_toner_black")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? BlackTonerInkReplaceCount { get; set; }
        //Replace toner cyan count
        /// <summary>
        /// The number of replacement of cyan toner
        /// </summary>
        [Name("replace_toner_cyan")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? CyanTonerInkReplaceCount { get; set; }
        //Replace toner magenta count
        /// <summary>
        /// The number of replacement of magenta toner
        /// </summary>
        [Name("replace_toner_magenta")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? MagentaTonerInkReplaceCount { get; set; }
        //Replace toner yellow count
        /// <summary>
        /// The number of replacement of yellow toner
        /// </summary>
        [Name("replace_toner_yellow")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? YellowTonerInkReplaceCount { get; set; }
        //Replace drumunit count
        /// <summary>
        /// The number of replacement of drum unit
        /// </summary>
        [Name("replace_drumunit")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumUnitReplaceCount { get; set; }
        //Replace drumunit black count
        /// <summary>
        /// The number of replacement of drum unit black
        /// </summary>
        [Name("replace_drumunit_black")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumUnitBlackReplaceCount { get; set; }
        //Replace drumunit cyan count
        /// <summary>
        /// The number of replacement of drum unit cyan
        /// </summary>
        [Name("replace_drumunit_cyan")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumUnitCyanReplaceCount { get; set; }
        //Replace drumunit magenta count
        /// <summary>
        /// The number of replacement of drum unit magenta
        /// </summary>
        [Name("replace_drumunit_magenta")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumUnitMagentaReplaceCount { get; set; }
        //Replace drumunit yellow count
        /// <summary>
        /// The number of replacement of drum unit yellow
        /// </summary>
        [Name("replace_drumunit_yellow")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? DrumUnitYellowReplaceCount { get; set; }
        //Replace pfkit1 count
        /// <summary>
        /// The number of replacement of paper feeding kit 1
        /// </summary>
        [Name("replace_pfkit1")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PaperFeedingKit1ReplaceCount { get; set; }
        //Replace pfkit2 count
        /// <summary>
        /// The number of replacement of paper feeding kit 2
        /// </summary>
        [Name("replace_pfkit2")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PaperFeedingKit2ReplaceCount { get; set; }
        //Replace pfkit3 count
        /// <summary>
        /// The number of replacement of paper feeding kit 3
        /// </summary>
        [Name("replace_pfkit3")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PaperFeedingKit3ReplaceCount { get; set; }
        //Replace pfkit4 count
        /// <summary>
        /// The number of replacement of paper feeding kit 4
        /// </summary>
        [Name("replace_pfkit4")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PaperFeedingKit4ReplaceCount { get; set; }
        //Replace pfkit5 count
        /// <summary>
        /// The number of replacement of paper feeding kit 5
        /// </summary>
        [Name("replace_pfkit5")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PaperFeedingKit5ReplaceCount { get; set; }
        //Replace pfkitmp count
        /// <summary>
        /// The number of replacement of paper feeding kit Mp
        /// </summary>
        [Name("replace_pfkitmp")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? PaperFeedingKitMpReplaceCount { get; set; }
        //Replace fuserunit count
        /// <summary>
        /// The number of replacement of fuser unit
        /// </summary>
        [Name("replace_fuserunit")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? FuserUnitReplaceCount { get; set; }
        /// <summary>
        /// The number of replacement of waste toner box
        /// </summary>
        [Name("replace_wastetonerbox")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? WasteTonerBoxWasteTankReplaceCount { get; set; }
        //Replace beltunit count
        /// <summary>
        /// The number of replacement of belt unit
        /// </summary>
        [Name("replace_beltunit")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? BeltUnitReplaceCount { get; set; }
        //Replace laserunit count
        /// <summary>
        /// The number of replacement of Laser unit
        /// </summary>
        [Name("replace_laserunit")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? LaserUnitReplaceCount { get; set; }
        //Replace staple cartridge count
        /// <summary>
        /// The number of replacement of staple cartridge
        /// </summary>
        [Name("replace_staple_cartridge")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? StapleReplaceCount { get; set; }
        //Jam MP Tray
        /// <summary>
        /// The number of JAM of MP Tray
        /// </summary>
        [Name("jam_mp_tray")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamMpManual { get; set; }
        //Jam Tray 1
        /// <summary>
        /// The number of JAM of tray 1
        /// </summary>
        [Name("jam_tray1")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamTray1 { get; set; }
        //Jam Tray 2
        /// <summary>
        /// The number of JAM of tray 2
        /// </summary>
        [Name("jam_tray2")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamTray2 { get; set; }
        //Jam Tray 3
        /// <summary>
        /// The number of JAM of tray 3
        /// </summary>
        [Name("jam_tray3")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamTray3 { get; set; }
        //Jam Tray 4
        /// <summary>
        /// The number of JAM of tray 4
        /// </summary>
        [Name("jam_tray4")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamTray4 { get; set; }
        //Jam Tray 5
        /// <summary>
        /// The number of JAM of tray 5
        /// </summary>
        [Name("jam_tray5")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamTray5 { get; set; }
        //Jam Inside
        /// <summary>
        /// The number of JAM of inside cover
        /// </summary>
        [Name("jam_inside")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamInside { get; set; }
        //Jam Rear Cover
        /// <summary>
        /// The number of JAM of rear cover
        /// </summary>
        [Name("jam_rear")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamRear { get; set; }
        //Jam Duplex
        /// <summary>
        /// The number of JAM of duplex unit
        /// </summary>
        [Name("jam_duplex")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? Jam2Sided { get; set; }
        //Jam Mailbox etc
        /// <summary>
        /// The number of JAM of mailbox, operation panel, output tray
        /// </summary>
        [Name("jam_mailbox")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamMailBoxJamOpOutputTray { get; set; }
        //Jam Total
        /// <summary>
        /// The number of JAM total
        /// </summary>
        [Name("jam_total")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamTotal { get; set; }
        //Jam ADF
        /// <summary>
        /// The number of ADF JAM
        /// </summary>
        [Name("jam_adf")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamAdf1Sided { get; set; }
        //Jam ADF 2SIDE
        /// <summary>
        /// The number of ADF JAM in duplex mode
        /// </summary>
        [Name("jam_adrdx")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamAdf2Sided { get; set; }
        //Jam MX rear cover
        /// <summary>
        /// The number of mailbox JAM of rear cover
        /// </summary>
        [Name("jam_mx_rear_cover")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamMxRearCover { get; set; }
        //Jam MX 1
        /// <summary>
        /// The number of mailbox JAM of mailbox mx1
        /// </summary>
        [Name("jam_mx1")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamMx1 { get; set; }
        //Jam MX 2
        /// <summary>
        /// The number of mailbox JAM of mailbox mx2
        /// </summary>
        [Name("jam_mx2")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamMx2 { get; set; }
        //Jam MX 3
        /// <summary>
        /// The number of mailbox JAM of mailbox mx3
        /// </summary>
        [Name("jam_mx3")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamMx3 { get; set; }
        //Jam MX 4
        /// <summary>
        /// The number of mailbox JAM of mailbox mx4
        /// </summary>
        [Name("jam_mx4")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamMx4 { get; set; }
        //Jam SF
        /// <summary>
        /// The number of Finishing JAM
        /// </summary>
        [Name("jam_sf")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? JamSf { get; set; }
        //History 1 page 
        /// <summary>
        /// Error history 1 page count
        /// </summary>
        [Name("errorhistory_page1")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ErrorHistory1PageCount { get; set; }
        //History 2 page
        /// <summary>
        /// Error history 2 page count
        /// </summary>
        [Name("errorhistory_page2")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ErrorHistory2PageCount { get; set; }
        //History 3 page
        /// <summary>
        /// Error history 3 page count
        /// </summary>
        [Name("errorhistory_page3")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ErrorHistory3PageCount { get; set; }
        //History 4 page
        /// <summary>
        /// Error history 4 page count
        /// </summary>
        [Name("errorhistory_page4")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ErrorHistory4PageCount { get; set; }
        //History 5 page
        /// <summary>
        /// Error history 5 page count
        /// </summary>
        [Name("errorhistory_page5")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ErrorHistory5PageCount { get; set; }
        //History 6 page
        /// <summary>
        /// Error history 6 page count
        /// </summary>
        [Name("errorhistory_page6")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ErrorHistory6PageCount { get; set; }
        //History 7 page
        /// <summary>
        /// Error history 7 page count
        /// </summary>
        [Name("errorhistory_page7")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ErrorHistory7PageCount { get; set; }
        //History 8 page
        /// <summary>
        /// Error history 8 page count
        /// </summary>
        [Name("errorhistory_page8")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ErrorHistory8PageCount { get; set; }
        //History 9 page
        /// <summary>
        /// Error history 9 page count
        /// </summary>
        [Name("errorhistory_page9")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ErrorHistory9PageCount { get; set; }
        //History 10 page
        /// <summary>
        /// Error history 10 page count
        /// </summary>
        [Name("errorhistory_page10")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? ErrorHistory10PageCount { get; set; }
        //Remain Toner K (in percent)
        /// <summary>
        /// Current Black remaining life
        /// </summary>
        [Name("remain_toner_black")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? BlackTonerInkRemainingLife { get; set; }
        //Remain Toner C
        /// <summary>
        /// Current Cyan remaining life
        /// </summary>
        [Name("remain_toner_cyan")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? CyanTonerInkRemainingLife { get; set; }
        //Remain Toner M
        /// <summary>
        /// Current Magenta remaining life
        /// </summary>
        [Name("remain_toner_magenta")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? MagentaTonerInkRemainingLife { get; set; }
        //Remain Toner Y
        /// <summary>
        /// Current Yellow remaining life
        /// </summary>
        [Name("remain_toner_Yellow")]
        [Db(DbAttribute.DbAttributeType.DbTypeInteger)]
        public int? YellowTonerInkRemainingLife { get; set; }
        //Coverage K
        /// <summary>
        /// Coverable coverage ratio of black
        /// </summary>
        [Name("coverage_black")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? BlackCoverage { get; set; }
        //Coverage C
        /// <summary>
        /// Coverable coverage ratio of cyan
        /// </summary>
        [Name("coverage_cyan")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? CyanCoverage { get; set; }
        //Coverage M
        /// <summary>
        /// Coverable coverage ratio of magenta
        /// </summary>
        [Name("coverage_magenta")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? MagentaCoverage { get; set; }
        //Coverage Y
        /// <summary>
        /// Coverable coverage ratio of yellow
        /// </summary>
        [Name("coverage_yellow")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? YellowCoverage { get; set; }
        //Curret Coverage K
        /// <summary>
        /// Current Coverage of black
        /// </summary>
        [Name("coverage_black_current")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? BlackCoverageCurrent { get; set; }
        //Curret Coverage C
        /// <summary>
        /// Current Coverage of cyan
        /// </summary>
        [Name("coverage_cyan_current")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? CyanCoverageCurrent { get; set; }
        //Curret Coverage M
        /// <summary>
        /// Current Coverage of magenta
        /// </summary>
        [Name("coverage_magenta_current")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? MagentaCoverageCurrent { get; set; }
        //Curret Coverage Y
        /// <summary>
        /// Current Coverage of yellow
        /// </summary>
        [Name("coverage_yellow_current")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? YellowCoverageCurrent { get; set; }
        //Total Coverage K
        /// <summary>
        /// Total Coverage of black
        /// </summary>
        [Name("coverage_black_total")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? BlackCoverageTotal { get; set; }
        //Total Coverage C
        /// <summary>
        /// Total Coverage of cyan
        /// </summary>
        [Name("coverage_cyan_total")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? CyanCoverageTotal { get; set; }
        //Total Coverage M
        /// <summary>
        /// Total Coverage of magenta
        /// </summary>
        [Name("coverage_magenta_total")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? MagentaCoverageTotal { get; set; }
        //Total Coverage Y
        /// <summary>
        /// Total Coverage of yellow
        /// </summary>
        [Name("coverage_yellow_total")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? YellowCoverageTotal { get; set; }
        //Latest Coverage K
        /// <summary>
        /// Latest Coverage of black
        /// </summary>
        [Name("coverage_black_latest")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? BlackCoverageLatest { get; set; }
        //Latest Coverage C
        /// <summary>
        /// Latest Coverage of cyan
        /// </summary>
        [Name("coverage_cyan_latest")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? CyanCoverageLatest { get; set; }
        //Latest Coverage M
        /// <summary>
        /// Latest Coverage of magenta
        /// </summary>
        [Name("coverage_magenta_latest")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? MagentaCoverageLatest { get; set; }
        //Latest Coverage Y
        /// <summary>
        /// Latest Coverage of yellow
        /// </summary>
        [Name("coverage_yellow_latest")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? YellowCoverageLatest { get; set; }
        //Previous Coverage K
        /// <summary>
        /// Previous Coverage of black
        /// </summary>
        [Name("coverage_black_previous")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? BlackCoveragePrevious { get; set; }
        //Previous Coverage C
        /// <summary>
        /// Previous Coverage of cyan
        /// </summary>
        [Name("coverage_cyan_previous")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? CyanCoveragePrevious { get; set; }
        //Previous Coverage M
        /// <summary>
        /// Previous Coverage of magenta
        /// </summary>
        [Name("coverage_magenta_previous")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? MagentaCoveragePrevious { get; set; }
        //Previous Coverage Y
        /// <summary>
        /// Previous Coverage of yellow
        /// </summary>
        [Name("coverage_yellow_previous")]
        [Db(DbAttribute.DbAttributeType.DbTypeReal)]
        public float? YellowCoveragePrevious { get; set; }
    }
}

/*
 * Maps each device log item to the string key it is stored under. The items cover identity and
 * status text, page and image counters, print and scan counts per function, counts per paper size,
 * remaining life and replacement counts of consumables, jam and error history, and toner coverage.
 * Most keys are lowercase snake_case, made of a prefix plus a color, tray or index suffix. The
 * suffix spelling differs between groups and a few keys break the casing, so a key assembled from
 * parts can miss the real one.
 */
namespace Umbrella.Common.Data.DeviceLog
{
    public static class DeviceLogConstants
    {
        /// <summary>
        /// ConnectionError is the only fully uppercase key in this class.
        /// </summary>
        public const string ConnectionError = "CONNECTION_ERROR";
        /// <summary>
        /// Image count keys use full color words plus a total and a count for the current drum; the
        /// Bk/C/M abbreviations in the names do not appear in the keys.
        /// </summary>
        public const string ImageCountBk = "imagecount_black";
        public const string ImageCountC = "imagecount_cyan";
        public const string ImageCountM = "imagecount_magenta";
        public const string ImageCountOfThisDrum = "imagecount_ofthisdrum";
        public const string ImageCountTotal = "imagecount_total";
        public const string ImageCountYellow = "imagecount_yellow";

        /// <summary>
        /// Each replacement count here pairs with a remaining-life key further down that uses
        /// "remain_" in place of "replace_", e.g. "replace_pickup_roller" and
        /// "remain_pickup_roller".
        /// </summary>
        public const string ReplacePickupRoller = "replace_pickup_roller";
        public const string ReplaceReverseRoller = "replace_reverse_roller";
        public const string ReplaceSeparationPad = "replace_separation_pad";

        /// <summary>
        /// The matching replacement count is WasteTonerBoxWasteTankReplaceCount,
        /// "replace_wastetonerbox".
        /// </summary>
        public const string RemainWasteTonerBox = "remain_wastetonerbox";

        public const string SysContact = "sys_contact";
        public const string SysLocation = "sys_location";
        public const string SysName = "sys_name";
        public const string IpAddress = "ipaddress";
        public const string SerialNumber = "serial_number";
        public const string RomVersion = "rom_version";
        public const string Macaddress = "macaddress";
        /// <summary>
        /// MultiStatus holds the bare "status_string". Status1 to Status10 append their index, so
        /// Status3 is "status_string" + "3" = "status_string3". All of these are separate from
        /// Status, "status".
        /// </summary>
        public const string MultiStatus = "status_string";
        public const string Status1 = "status_string1";
        public const string Status2 = "status_string2";
        public const string Status3 = "status_string3";
        public const string Status4 = "status_string4";
        public const string Status5 = "status_string5";
        public const string Status6 = "status_string6";
        public const string Status7 = "status_string7";
        public const string Status8 = "status_string8";
        public const string Status9 = "status_string9";
        public const string Status10 = "status_string10";
        /// <summary>
        /// TotalPageCount ("page_count") is a different key from PrintPageCount
        /// ("print_page_count"). Total2SidedPrintCount spells two-sided as "duplex", as Jam2Sided
        /// does, while the counter region below uses "2_sided".
        /// </summary>
        public const string TotalPageCount = "page_count";
        public const string ColorPageCount = "color_page_count";
        public const string MonoPageCount = "mono_page_count";
        public const string Total2SidedPrintCount = "total_duplex_print_count";
        /// <summary>
        /// "Halfcutcount" starts with an uppercase letter and "PrintLength" is PascalCase, while
        /// "cutcount" and "full_cutcount" are lowercase, so a case-sensitive lookup needs the exact
        /// text.
        /// </summary>
        public const string TotalCutCount = "cutcount";
        public const string TotalFullCutCount = "full_cutcount";
        public const string TotalHalfCutCount = "Halfcutcount";
        public const string TotalPrintLength = "PrintLength";

        #region Counter Information
        /// <summary>
        /// Each print source (fax, copy, PC print, other print) has a total key
        /// "total_pages_printed_{source}" and color, mono and 2-sided keys
        /// "total_pages_printed_{kind}_{source}"; for example, color copy is
        /// "total_pages_printed_color_copy".
        /// </summary>
        public const string TotalPagesPrintedFax = "total_pages_printed_fax";
        public const string TotalPagesPrintedColorFax = "total_pages_printed_color_fax";
        public const string TotalPagesPrintedMonoFax = "total_pages_printed_mono_fax";
        public const string TotalPagesPrinted2SidedFax = "total_pages_printed_2_sided_fax";

        public const string TotalPagesPrintedCopy = "total_pages_printed_copy";
        public const string TotalPagesPrintedColorCopy = "total_pages_printed_color_copy";
        public const string TotalPagesPrintedMonoCopy = "total_pages_printed_mono_copy";
        public const string TotalPagesPrinted2SidedCopy = "total_pages_printed_2_sided_copy";

        public const string TotalPagesPrintedPcPrint = "total_pages_printed_pc_print";
        public const string TotalPagesPrintedColorPcPrint = "total_pages_printed_color_pc_print";
        public const string TotalPagesPrintedMonoPcPrint = "total_pages_printed_mono_pc_print";
        public const string TotalPagesPrinted2SidedPcPrint = "total_pages_printed_2_sided_pc_print";

        public const string TotalPagesPrintedOtherPrint = "total_pages_printed_other_print";
        public const string TotalPagesPrintedColorOtherPrint = "total_pages_printed_color_other_print";
        public const string TotalPagesPrintedMonoOtherPrint = "total_pages_printed_mono_other_print";
        public const string TotalPagesPrinted2SidedOtherPrint = "total_pages_printed_2_sided_other_print";

        /// <summary>
        /// Color and mono 2-sided counts exist for copy, PC print and other print but not for fax,
        /// using the pattern "total_pages_printed_{color|mono}_2_sided_{source}".
        /// </summary>
        public const string TotalPagesPrintedColor2SidedCopy = "total_pages_printed_color_2_sided_copy";
        public const string TotalPagesPrintedMono2SidedCopy = "total_pages_printed_mono_2_sided_copy";

        public const string TotalPagesPrintedColor2SidedPcPrint = "total_pages_printed_color_2_sided_pc_print";
        public const string TotalPagesPrintedMono2SidedPcPrint = "total_pages_printed_mono_2_sided_pc_print";

        public const string TotalPagesPrintedColor2SidedOtherPrint = "total_pages_printed_color_2_sided_other_print";
        public const string TotalPagesPrintedMono2SidedOtherPrint = "total_pages_printed_mono_2_sided_other_print";

        /// <summary>
        /// Scan counts: a total, plus its split into ADF 1-sided, ADF 2-sided and flatbed.
        /// </summary>
        public const string TotalPagesScanned = "total_pages_scanned";
        public const string TotalPagesScannedAdf1Sided = "total_pages_scanned_adf_1_sided";
        public const string TotalPagesScannedAdf2Sided = "total_pages_scanned_adf_2_sided";
        public const string TotalPagesScannedFlatbed = "total_pages_scanned_flatbed";

        /// <summary>
        /// Print counts by paper size all start with the "print_page_count" text that
        /// PrintPageCount holds. Only A3/Ledger and other sizes are split into mono and color keys.
        /// </summary>
        public const string PrintPageCountA4Letter = "print_page_count_a4_letter";
        public const string PrintPageCountLegalFolio = "print_page_count_legal_folio";
        public const string PrintPageCountB5Exe = "print_page_count_b5_exe";
        public const string PrintPageCountEnvelopes = "print_page_count_envelopes";
        public const string PrintPageCountA5A5L = "print_page_count_a5_a5l";
        public const string PrintPageCountOthers = "print_page_count_others";
        public const string PrintPageCountA3LedgerMono = "print_page_count_a3_ledger_mono";
        public const string PrintPageCountA3LedgerColor = "print_page_count_a3_ledger_color";
        public const string PrintPageCountOtherSizeMono = "print_page_count_other_size_mono";
        public const string PrintPageCountOtherSizeColor = "print_page_count_other_size_color";
        #endregion

        #region DeviceStatusInformation
        /// <summary>
        /// Drum remaining-life keys spell colors in full ("remain_drumunit_black"), while the
        /// DrumCount keys below use short suffixes ("drum_count_bk"), so one color suffix cannot
        /// serve both groups.
        /// </summary>
        public const string DrumUnitRemainingLife = "remain_drumunit";
        public const string DrumUnitBkRemainingLife = "remain_drumunit_black";
        public const string DrumUnitCRemainingLife = "remain_drumunit_cyan";
        public const string DrumUnitMRemainingLife = "remain_drumunit_magenta";
        public const string DrumUnitYRemainingLife = "remain_drumunit_yellow";

        /// <summary>
        /// Paper feeding kits are numbered 1 to 5 plus "mp". The replacement counts below use the
        /// same suffixes, with "replace_" in place of "remain_".
        /// </summary>
        public const string PaperFeedingKit1RemainingLife = "remain_pfkit1";
        public const string PaperFeedingKit2RemainingLife = "remain_pfkit2";
        public const string PaperFeedingKit3RemainingLife = "remain_pfkit3";
        public const string PaperFeedingKit4RemainingLife = "remain_pfkit4";
        public const string PaperFeedingKit5RemainingLife = "remain_pfkit5";
        public const string PaperFeedingKitMpRemainingLife = "remain_pfkitmp";

        public const string FuserUnitRemainingLife = "remain_fuserunit";
        public const string BeltUnitRemainingLife = "remain_beltunit";
        public const string LaserUnitRemainingLife = "remain_Laserunit"; // note case L

        public const string PickupRollerRemainingLife = "remain_pickup_roller";
        public const string SeparationPadRemainingLife = "remain_separation_pad";
        public const string ReverseRollerRemainingLife = "remain_reverse_roller";

        public const string DrumCount = "drum_count";
        public const string DrumCountBk = "drum_count_bk";
        public const string DrumCountC = "drum_count_c";
        public const string DrumCountM = "drum_count_m";
        public const string DrumCountY = "drum_count_y";

        /// <summary>
        /// Toner/ink replacement counts use full color words. The matching remaining-life keys come
        /// later, starting at TonerInkBkRemainingLife.
        /// </summary>
        public const string TonerInkBkReplaceCount = "replace_toner_black";
        public const string TonerInkCReplaceCount = "replace_toner_cyan";
        public const string TonerInkMReplaceCount = "replace_toner_magenta";
        public const string TonerInkYReplaceCount = "replace_toner_yellow";

        /// <summary>
        /// Drum unit replacement counts mirror the drum remaining-life keys, with "replace_" in
        /// place of "remain_".
        /// </summary>
        public const string DrumUnitReplaceCount = "replace_drumunit";
        public const string DrumUnitBkReplaceCount = "replace_drumunit_black";
        public const string DrumUnitCReplaceCount = "replace_drumunit_cyan";
        public const string DrumUnitMReplaceCount = "replace_drumunit_magenta";
        public const string DrumUnitYReplaceCount = "replace_drumunit_yellow";

        public const string PaperFeedingKit1ReplaceCount = "replace_pfkit1";
        public const string PaperFeedingKit2ReplaceCount = "replace_pfkit2";
        public const string PaperFeedingKit3ReplaceCount = "replace_pfkit3";
        public const string PaperFeedingKit4ReplaceCount = "replace_pfkit4";
        public const string PaperFeedingKit5ReplaceCount = "replace_pfkit5";
        public const string PaperFeedingKitMpReplaceCount = "replace_pfkitmp";

        public const string FuserUnitReplaceCount = "replace_fuserunit";
        public const string WasteTonerBoxWasteTankReplaceCount = "replace_wastetonerbox";
        public const string BeltUnitReplaceCount = "replace_beltunit";
        public const string LaserUnitReplaceCount = "replace_laserunit";

        public const string StapleCartridgeReplaceCount = "replace_staple_cartridge";
        #endregion

        #region ErrorHistory
        /// <summary>
        /// Jam counts by location: trays are "jam_tray1" to "jam_tray5", the multipurpose tray is
        /// "jam_mp_tray", and MX units are "jam_mx1" to "jam_mx4"; JamTotal is its own key, not a
        /// sum computed here.
        /// </summary>
        public const string JamMpManual = "jam_mp_tray";
        public const string JamTray1 = "jam_tray1";
        public const string JamTray2 = "jam_tray2";
        public const string JamTray3 = "jam_tray3";
        public const string JamTray4 = "jam_tray4";
        public const string JamTray5 = "jam_tray5";
        public const string JamInside = "jam_inside";
        public const string JamRear = "jam_rear";
        public const string Jam2Sided = "jam_duplex";
        public const string JamMailboxJamOpOutputTray = "jam_mailbox";
        public const string JamTotal = "jam_total";
        /// <summary>
        /// The two ADF jam keys are "jam_adf" and "jam_adrdx"; the second is not the first plus a
        /// suffix, so it cannot be derived from it.
        /// </summary>
        public const string JamAdf1Sided = "jam_adf";
        public const string JamAdf2Sided = "jam_adrdx";
        public const string JamMxRearCover = "jam_mx_rear_cover";
        public const string JamMx1 = "jam_mx1";
        public const string JamMx2 = "jam_mx2";
        public const string JamMx3 = "jam_mx3";
        public const string JamMx4 = "jam_mx4";
        public const string JamSF = "jam_sf";
        #endregion

        /// <summary>
        /// ErrorHistory is the bare prefix. Entries 1 to 10 append their index, and entry N's page
        /// count is stored under "errorhistory_pageN", so entry 4 pairs "errorhistory4" with
        /// "errorhistory_page4".
        /// </summary>
        public const string ErrorHistory = "errorhistory";

        public const string ErrorHistory1PageCount = "errorhistory_page1";
        public const string ErrorHistory2PageCount = "errorhistory_page2";
        public const string ErrorHistory3PageCount = "errorhistory_page3";
        public const string ErrorHistory4PageCount = "errorhistory_page4";
        public const string ErrorHistory5PageCount = "errorhistory_page5";
        public const string ErrorHistory6PageCount = "errorhistory_page6";
        public const string ErrorHistory7PageCount = "errorhistory_page7";
        public const string ErrorHistory8PageCount = "errorhistory_page8";
        public const string ErrorHistory9PageCount = "errorhistory_page9";
        public const string ErrorHistory10PageCount = "errorhistory_page10";

        public const string ErrorHistory1 = "errorhistory1";
        public const string ErrorHistory2 = "errorhistory2";
        public const string ErrorHistory3 = "errorhistory3";
        public const string ErrorHistory4 = "errorhistory4";
        public const string ErrorHistory5 = "errorhistory5";
        public const string ErrorHistory6 = "errorhistory6";
        public const string ErrorHistory7 = "errorhistory7";
        public const string ErrorHistory8 = "errorhistory8";
        public const string ErrorHistory9 = "errorhistory9";
        public const string ErrorHistory10 = "errorhistory10";

        public const string TonerInkBkRemainingLife = "remain_toner_black";
        public const string TonerInkCRemainingLife = "remain_toner_cyan";
        public const string TonerInkMRemainingLife = "remain_toner_magenta";

        public const string TonerInkYRemainingLife = "remain_toner_Yellow"; // note case y

        /// <summary>
        /// Coverage keys follow "coverage_{color}" with an optional _current, _total, _latest or
        /// _previous suffix, which gives five keys per color; for example, CoverageC_Latest is
        /// "coverage_cyan" + "_latest".
        /// </summary>
        public const string CoverageBk = "coverage_black";
        public const string CoverageC = "coverage_cyan";
        public const string CoverageM = "coverage_magenta";
        public const string CoverageY = "coverage_yellow";
        public const string CoverageBk_Current = "coverage_black_current";
        public const string CoverageC_Current = "coverage_cyan_current";
        public const string CoverageM_Current = "coverage_magenta_current";
        public const string CoverageY_Current = "coverage_yellow_current";
        public const string CoverageBk_Total = "coverage_black_total";
        public const string CoverageC_Total = "coverage_cyan_total";
        public const string CoverageM_Total = "coverage_magenta_total";
        public const string CoverageY_Total = "coverage_yellow_total";
        public const string CoverageBk_Latest = "coverage_black_latest";
        public const string CoverageC_Latest = "coverage_cyan_latest";
        public const string CoverageM_Latest = "coverage_magenta_latest";
        public const string CoverageY_Latest = "coverage_yellow_latest";
        public const string CoverageBk_Previous = "coverage_black_previous";
        public const string CoverageC_Previous = "coverage_cyan_previous";
        public const string CoverageM_Previous = "coverage_magenta_previous";
        public const string CoverageY_Previous = "coverage_yellow_previous";

        public const string Status = "status";
        public const string PrintPageCount = "print_page_count";
        /// <summary>
        /// DeviceType holds the model name key, "sys_modelname"; the text does not follow the
        /// constant's name.
        /// </summary>
        public const string DeviceType = "sys_modelname";
        public const string Date = "date";

        /// <summary>
        /// Finishing counts for stapling and offset output.
        /// </summary>
        public const string FinishingCountStaple = "finishing_count_staple";
        public const string FinishingCountOffset = "finishing_count_offset";
    }
}

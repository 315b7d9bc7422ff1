using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Umbrella.Common.Data.Device;

namespace Umbrella.Common.Util
{
    /// <summary>
    /// The MIB objects the programs read, by id, with their OIDs, and the conversions of MIB
    /// strings between the printer's character set and the PC's. Standard objects have their
    /// standard OIDs; several ids naming one object share its value.
    /// </summary>
    public static class MibUtil
    {
        /// <summary>
        /// Each value is an index into Oids. Ids run without gaps from 1 to the table's last entry,
        /// and a new id needs its OID at the same position. Aliases reuse a value instead of adding
        /// one, so ToString of an aliased value may return any of its names.
        /// </summary>
        public enum MibId
        {
            /// <summary>
            /// Ids 1–3 are the system group's sysName, sysLocation and sysContact scalars, hence
            /// the .0 instance.
            /// </summary>
            NodeName = 1,
            SysName = NodeName,
            SYS_NAME = NodeName,
            sys_name = NodeName,
            PRINTER_NAME = NodeName,
            Location = 2,
            SysLocation = Location,
            SYS_LOCATION = Location,
            sys_location = Location,
            PRINTER_CONSOLE_LOCATION = Location,
            Contact = 3,
            SysContact = Contact,
            SYS_CONTACT = Contact,
            sys_contact = Contact,
            PRINTER_CONSOLE_CONTACT = Contact,
            /// <summary>
            /// hrDeviceDescr of device row 1.
            /// </summary>
            ModelName = 4,
            SysModelName = ModelName,
            sys_modelname = ModelName,
            SYS_MODEL = ModelName,
            PRODUCT_NAME = ModelName,
            MODELNAME_ID = ModelName,
            /// <summary>
            /// prtGeneralSerialNumber of row 1.
            /// </summary>
            Serial = 5,
            SERIAL_NUMBER = Serial,
            SERIALNUMBER = Serial,
            serial_number = Serial,
            SysSerialNumber = Serial,
            PRODUCT_SERIAL_NUMBER = Serial,
            /// <summary>
            /// ifPhysAddress of interface 1; EWS_MAC_ADDRESS_2 is the same column for interface 2.
            /// </summary>
            MacAddress = 6,
            MAC_ADDRESS = MacAddress,
            EWS_MAC_ADDRESS_2 = 7,
            /// <summary>
            /// Ids 8–11 share one private subtree and differ only in the arc before .0 (3 to 6).
            /// </summary>
            Ip4Address = 8,
            IP_ADDRESS = Ip4Address,
            ipaddress = Ip4Address,
            ModelIpAddress = Ip4Address,
            NETWORK_INTERFACE_ADDRESS = Ip4Address,
            NetSubnetMask = 9,
            NetGateway = 10,
            BootMethod = 11,
            /// <summary>
            /// Ids 12–21 are rows 1–10 of prtConsoleDisplayBufferText. Id 12 + k − 1 reads row k,
            /// so STATUS_STR_STR5 (16) reads row 5.
            /// </summary>
            PanelString = 12,
            PRINTER_CONSOLE_DISPLAY_BUFFER_TEXT1 = PanelString,
            status_string = PanelString,
            STATUS_STR_STR1 = PanelString,
            STATUS_STR_STR2 = 13,
            STATUS_STR_STR3 = 14,
            STATUS_STR_STR4 = 15,
            STATUS_STR_STR5 = 16,
            STATUS_STR_STR6 = 17,
            STATUS_STR_STR7 = 18,
            STATUS_STR_STR8 = 19,
            STATUS_STR_STR9 = 20,
            STATUS_STR_STR10 = 21,
            /// <summary>
            /// prtGeneralCurrentLocalization of row 1.
            /// </summary>
            CurrentLocalization = 22,
            CharacterCodeCondition = CurrentLocalization,
            SupportedLocalizations = 23,
            CharacterCodeConditionAvailable = SupportedLocalizations,
            /// <summary>
            /// prtMarkerLifeCount for marker 1 of device 1.
            /// </summary>
            PageCount = 24,
            PageCountTotal = PageCount,
            PAGE_COUNT_TOTAL = PageCount,
            page_count = PageCount,
            PrintCounter = PageCount,
            PRINTER_MARKER_LIFE_COUNT = PageCount,
            /// <summary>
            /// Ids 25–32 are table entries and columns with no row index. Supplies type,
            /// description, unit, max capacity and level are columns 5–9, and 32 is colorant column
            /// 4. They name no single instance, so a get needs the row index appended, or the table
            /// is walked.
            /// </summary>
            PRTMARKERSUPPLIES_ENTRY = 25,
            PRTMARKERSUPPLIES_TYPE = 26,
            PRTMARKERSUPPLIES_DESCRIPTION = 27,
            /// <summary>
            /// SysToner and SysTonerLevel alias columns, so they also need a row index.
            /// </summary>
            SysToner = PRTMARKERSUPPLIES_DESCRIPTION,
            PRTMARKERSUPPLIES_SUPPLYUNIT = 28,
            PRTMARKERSUPPLIES_MAXCAPACITY = 29,
            PRTMARKERSUPPLIES_LEVEL = 30,
            SysTonerLevel = PRTMARKERSUPPLIES_LEVEL,
            PRTMARKERCOLORANT_ENTRY = 31,
            PRTMARKERSUPPLIES_COLORANT = 32,
            /// <summary>
            /// Ids 33–43 share one private subtree, but their last arcs do not follow id order: 35
            /// ends in .78, 42 in .84, and 43 goes deeper. Neither can be inferred from the other.
            /// </summary>
            UstatusCode = 33,
            PrtUstatusCode = UstatusCode,
            status_code = UstatusCode,
            BrInfoMaintenance = 34,
            INFORMATION_MAINTENANCE = BrInfoMaintenance,
            MaintenanceInfo1 = BrInfoMaintenance,
            brInfoMaintenance1 = BrInfoMaintenance,
            BrInfoMaintenance2 = 35,
            brInfoMaintenance2 = BrInfoMaintenance2,
            INFORMATION_COUNTER = 36,
            INFORMATION_REMAINING = 37,
            FirmwareInformation = 38,
            INFO_ROMVERSION_SYS4 = FirmwareInformation,
            INFORMATION_COVERAGE = 39,
            INFORMATION_REPLACE_COUNT = 40,
            LikeReplaceCount = INFORMATION_REPLACE_COUNT,
            INFORMATION_JAM_COUNT = 41,
            INFO_COVERAGE_DETAIL = 42,
            NTFGROUPID = 43,
            ntf_groupid = NTFGROUPID,
            /// <summary>
            /// From here to id 66 the OID is …900.N.0 with N = id − 43: id 44 is 900.1.0, and id 66
            /// is 900.23.0.
            /// </summary>
            BrInfoSupplyType = 44,
            BrotherOnlineRequestStatus = 45,
            BrotherOnlineSupportInfo = 46,
            COVER_OPEN1 = 47,
            COVER_OPEN2 = 48,
            COVER_OPEN3 = 49,
            COVER_OPEN4 = 50,
            COVER_OPEN5 = 51,
            COVER_OPEN6 = 52,
            COVER_OPEN7 = 53,
            COVER_OPEN8 = 54,
            CryptoPjlIndex = 55,
            CustomUiActivation = 56,
            CustomUiLockState = 57,
            CustomUiSchemaVersion = 58,
            CustomUiSupportInformation = 59,
            CustomUiVersion = 60,
            DeviceStatusColorTheme = 61,
            EventCode = 62,
            EventType = 63,
            Ews443Enabled = 64,
            Ews8080Enabled = 65,
            Ews80Enabled = 66,
            /// <summary>
            /// This is the one standard OID in the run, snmpEngineID. The ids after it map to
            /// …900.N.0 with N = id − 44: id 68 is 900.24.0, and id 193 is 900.149.0.
            /// </summary>
            GET_ENG = 67,
            INFORMATION_COUNTER2 = 68,
            INFO_COVERAGE_BLACK = 69,
            INFO_COVERAGE_COUNT = 70,
            INFO_COVERAGE_CYAN = 71,
            INFO_COVERAGE_MAGENTA = 72,
            INFO_COVERAGE_ORIGINAL_BLACK = 73,
            INFO_COVERAGE_ORIGINAL_CYAN = 74,
            INFO_COVERAGE_ORIGINAL_MAGENTA = 75,
            INFO_COVERAGE_ORIGINAL_YELLOW = 76,
            INFO_COVERAGE_YELLOW = 77,
            INFO_REMAIN_TRANSFERBELT = 78,
            INFO_ROMVERSION_SYSE = 79,
            INFO_SCAN_DONE_EMAIL = 80,
            INFO_SCAN_DONE_FTP = 81,
            INFO_SCAN_DONE_NET = 82,
            INFO_SCAN_EMAIL_DOMAINERR = 83,
            INFO_SCAN_EMAIL_ERR = 84,
            INFO_SCAN_EMAIL_MAXERR = 85,
            INFO_SCAN_EMAIL_MEMERR = 86,
            INFO_SCAN_EMAIL_PASSERR = 87,
            INFO_SCAN_EMAIL_SERVERERR = 88,
            INFO_SCAN_EMAIL_USERERR = 89,
            INFO_SCAN_FTP_DIRERR = 90,
            INFO_SCAN_FTP_ERR = 91,
            INFO_SCAN_FTP_PASSERR = 92,
            INFO_SCAN_FTP_SERVERRERR = 93,
            INFO_SCAN_FTP_USERERR = 94,
            INFO_SCAN_NET_AUTHERR = 95,
            INFO_SCAN_NET_COMMERR = 96,
            INFO_SCAN_NET_DEVICEERR = 97,
            INFO_SCAN_NET_ERR = 98,
            INFO_SCAN_NET_LINEERR = 99,
            INFO_SCAN_NET_MODEERR = 100,
            INFO_SCAN_NET_PROTOERR = 101,
            INFO_SCAN_OPERATIONERR = 102,
            INFO_SCAN_PAPER_A3 = 103,
            INFO_SCAN_PAPER_A4 = 104,
            INFO_SCAN_PAPER_B4 = 105,
            INFO_SCAN_PAPER_B5 = 106,
            INFO_SCAN_READ_CHERR = 107,
            INFO_SCAN_READ_DATAERR = 108,
            INFO_SCAN_READ_ERR = 109,
            INFO_SCAN_READ_MEMERR = 110,
            INFO_SCAN_READ_ORGERR = 111,
            LightSolutionVersion = 112,
            MIB_160FUNC_TYPE_CNT_2IN1 = 113,
            MIB_160FUNC_TYPE_CNT_4IN1 = 114,
            MIB_160FUNC_TYPE_CNT_BOOKLET = 115,
            MIB_160FUNC_TYPE_CNT_MAIL_FROM_HOST = 116,
            MIB_160FUNC_TYPE_CNT_POSTER = 117,
            MIB_160FUNC_TYPE_CNT_SCAN_TO_HOST = 118,
            MIB_160FUNC_TYPE_CNT_STBL_LDMODE_COPY_JOBCNT = 119,
            MIB_160FUNC_TYPE_CNT_WATERMARK = 120,
            MIB_494_MON_MAIL_DIDNOT_SEND = 121,
            MIB_ERROR_HISTORY_HISTORY10_STR = 122,
            MIB_ERROR_HISTORY_HISTORY1_STR = 123,
            MIB_ERROR_HISTORY_HISTORY2_STR = 124,
            MIB_ERROR_HISTORY_HISTORY3_STR = 125,
            MIB_ERROR_HISTORY_HISTORY4_STR = 126,
            MIB_ERROR_HISTORY_HISTORY5_STR = 127,
            MIB_ERROR_HISTORY_HISTORY6_STR = 128,
            MIB_ERROR_HISTORY_HISTORY7_STR = 129,
            MIB_ERROR_HISTORY_HISTORY8_STR = 130,
            MIB_ERROR_HISTORY_HISTORY9_STR = 131,
            MIB_ERROR_HISTORY_TOTAL10_INT = 132,
            MIB_ERROR_HISTORY_TOTAL1_INT = 133,
            MIB_ERROR_HISTORY_TOTAL2_INT = 134,
            MIB_ERROR_HISTORY_TOTAL3_INT = 135,
            MIB_ERROR_HISTORY_TOTAL4_INT = 136,
            MIB_ERROR_HISTORY_TOTAL5_INT = 137,
            MIB_ERROR_HISTORY_TOTAL6_INT = 138,
            MIB_ERROR_HISTORY_TOTAL7_INT = 139,
            MIB_ERROR_HISTORY_TOTAL8_INT = 140,
            MIB_ERROR_HISTORY_TOTAL9_INT = 141,
            NGTS_RADF = 142,
            NGTS_SIZE = 143,
            NGTS_SR = 144,
            NGTS_TOTAL = 145,
            NGT_PPS = 146,
            NGT_RADF = 147,
            NGT_SCAN_SR = 148,
            NGT_TOTAL = 149,
            NetModelName = 150,
            NetUserName = 151,
            PanelStringCode = 152,
            PasswordPolicyMininumLength = 153,
            Preference = 154,
            REMAINING_PERCENT_REMAIN_BLACK_KEY = 155,
            REMAINING_PERCENT_REMAIN_CYAN_KEY = 156,
            REMAINING_PERCENT_REMAIN_FUSER_MAINTENANCE_KIT = 157,
            REMAINING_PERCENT_REMAIN_MAGENTA_KEY = 158,
            REMAINING_PERCENT_REMAIN_TRANSFER_BELT = 159,
            REMAINING_PERCENT_REMAIN_TRANSFER_ROLLER = 160,
            REMAINING_PERCENT_REMAIN_WASTE_CARTRIDGE = 161,
            REMAINING_PERCENT_REMAIN_YELLOW_KEY = 162,
            REMAIN_BLACK_KEY = 163,
            REMAIN_CYAN_KEY = 164,
            REMAIN_FINISHING_TRAY_STAPLE = 165,
            REMAIN_FUSER_MAINTENANCE_KIT = 166,
            REMAIN_MAGENTA_KEY = 167,
            REMAIN_PERFECTBINDING_STAPLE = 168,
            REMAIN_STAPLE_REMAIN4000 = 169,
            REMAIN_TRANSFER_ROLLER = 170,
            REMAIN_WASTE_CARTRIDGE = 171,
            REMAIN_YELLOW_KEY = 172,
            REPLACE_BLACK_KEY = 173,
            REPLACE_CYAN_KEY = 174,
            REPLACE_FINISHING_TRAY_WASTE = 175,
            REPLACE_MAGENTA_KEY = 176,
            REPLACE_PAPERFEED_KIT_FUSER = 177,
            REPLACE_TRANSFER_BELT = 178,
            REPLACE_TRANSFER_ROLLER = 179,
            REPLACE_WASTE_CARTRIDGE = 180,
            REPLACE_YELLOW_KEY = 181,
            SchemaVersion = 182,
            SubFirmwareInformation = 183,
            SupplyInfBlackColor = 184,
            SupplyInfCapacityBlack = 185,
            SupplyInfCapacityCyan = 186,
            SupplyInfCapacityMagenta = 187,
            SupplyInfCapacityYellow = 188,
            SupplyInfCyanColor = 189,
            SupplyInfMagentaColor = 190,
            SupplyInfYellowColor = 191,
            SysFuser = 192,
            UstatusColor = 193,
            /// <summary>
            /// The last id maps to 900.151.0. The table holds 195 entries (0–194), so an id 195
            /// would need a 196th entry.
            /// </summary>
            PhoenixCapability = 194,
        }

        /// <summary>OIDs indexed by MibId value; an id with no OID is past the end.</summary>
        private static readonly string[] Oids =
        {
            null,
            "1.3.6.1.2.1.1.5.0",
            "1.3.6.1.2.1.1.6.0",
            "1.3.6.1.2.1.1.4.0",
            "1.3.6.1.2.1.25.3.2.1.3.1",
            "1.3.6.1.2.1.43.5.1.1.17.1",
            "1.3.6.1.2.1.2.2.1.6.1",
            "1.3.6.1.2.1.2.2.1.6.2",
            "1.3.6.1.4.1.1240.2.3.4.5.2.3.0",
            "1.3.6.1.4.1.1240.2.3.4.5.2.4.0",
            "1.3.6.1.4.1.1240.2.3.4.5.2.5.0",
            "1.3.6.1.4.1.1240.2.3.4.5.2.6.0",
            "1.3.6.1.2.1.43.16.5.1.2.1.1",
            "1.3.6.1.2.1.43.16.5.1.2.1.2",
            "1.3.6.1.2.1.43.16.5.1.2.1.3",
            "1.3.6.1.2.1.43.16.5.1.2.1.4",
            "1.3.6.1.2.1.43.16.5.1.2.1.5",
            "1.3.6.1.2.1.43.16.5.1.2.1.6",
            "1.3.6.1.2.1.43.16.5.1.2.1.7",
            "1.3.6.1.2.1.43.16.5.1.2.1.8",
            "1.3.6.1.2.1.43.16.5.1.2.1.9",
            "1.3.6.1.2.1.43.16.5.1.2.1.10",
            "1.3.6.1.2.1.43.5.1.1.2.1",
            "1.3.6.1.2.1.43.7.1.1.4.1",
            "1.3.6.1.2.1.43.10.2.1.4.1.1",
            "1.3.6.1.2.1.43.11.1.1",
            "1.3.6.1.2.1.43.11.1.1.5",
            "1.3.6.1.2.1.43.11.1.1.6",
            "1.3.6.1.2.1.43.11.1.1.7",
            "1.3.6.1.2.1.43.11.1.1.8",
            "1.3.6.1.2.1.43.11.1.1.9",
            "1.3.6.1.2.1.43.12.1.1",
            "1.3.6.1.2.1.43.12.1.1.4",
            "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.6.0",
            "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.8.0",
            "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.78.0",
            "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.10.0",
            "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.11.0",
            "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.17.0",
            "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.18.0",
            "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.20.0",
            "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.21.0",
            "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.84.0",
            "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.58.1.1.2.1",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.1.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.2.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.3.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.4.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.5.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.6.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.7.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.8.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.9.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.10.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.11.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.12.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.13.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.14.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.15.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.16.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.17.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.18.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.19.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.20.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.21.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.22.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.23.0",
            "1.3.6.1.6.3.10.2.1.1.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.24.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.25.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.26.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.27.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.28.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.29.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.30.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.31.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.32.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.33.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.34.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.35.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.36.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.37.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.38.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.39.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.40.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.41.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.42.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.43.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.44.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.45.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.46.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.47.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.48.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.49.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.50.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.51.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.52.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.53.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.54.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.55.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.56.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.57.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.58.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.59.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.60.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.61.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.62.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.63.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.64.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.65.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.66.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.67.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.68.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.69.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.70.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.71.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.72.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.73.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.74.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.75.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.76.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.77.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.78.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.79.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.80.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.81.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.82.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.83.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.84.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.85.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.86.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.87.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.88.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.89.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.90.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.91.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.92.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.93.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.94.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.95.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.96.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.97.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.98.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.99.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.100.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.101.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.102.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.103.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.104.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.105.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.106.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.107.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.108.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.109.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.110.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.111.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.112.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.113.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.114.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.115.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.116.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.117.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.118.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.119.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.120.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.121.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.122.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.123.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.124.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.125.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.126.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.127.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.128.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.129.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.130.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.131.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.132.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.133.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.134.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.135.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.136.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.137.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.138.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.139.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.140.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.141.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.142.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.143.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.144.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.145.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.146.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.147.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.148.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.149.0",
            "1.3.6.1.4.1.2435.2.4.3.2435.5.900.151.0",
        };

        /// <summary>
        /// Keyed by the table's strings, so aliases don't matter. A duplicate or null OID would
        /// throw here and fail the whole type's initialisation. Oid2Id needs an exact match, with
        /// no leading dot and the instance suffix included.
        /// </summary>
        private static readonly Dictionary<string, MibId> OidToId =
            Enumerable.Range(1, Oids.Length - 1).ToDictionary(i => Oids[i], i => (MibId)i);

        /// <summary>Control characters a panel line may carry, removed before the line is shown.</summary>
        public static readonly Regex PanelStringRegex = new Regex(@"[\x00-\x1F\x7F]");

        /// <summary>
        /// Id 0 gives null; a value outside 0–194 throws IndexOutOfRangeException.
        /// </summary>
        public static string ConvertMibId2Oid(MibId id) => Oids[(int)id];

        /// <summary>The id of an OID, or 0 (no id) for an OID the table does not hold.</summary>
        public static MibId Oid2Id(string oid) => oid != null && OidToId.TryGetValue(oid, out var id) ? id : 0;

        /// <summary>The charset of a prtLocalizationCharacterSet value (its registered number).</summary>
        public static CharsetRfc3808 GetCharCode(string value)
        {
            // The Integer style allows surrounding spaces and a sign. Text that isn't a number,
            // and numbers with no CharsetRfc3808 member, give Unknown.
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var code) && Enum.IsDefined(typeof(CharsetRfc3808), code)
                ? (CharsetRfc3808)code
                : CharsetRfc3808.Unknown;
        }

        /// <summary>Integer value of a MIB string; -1 when it is not a number.</summary>
        public static int ConvInt(string value) => int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : -1;

        /// <summary>The encoding of a printer charset; unknown ones use the PC's default.</summary>
        private static Encoding GetEncoding(CharsetRfc3808 charset)
        {
            // A code page the runtime cannot supply makes GetEncoding throw; the catch sends that
            // to the default below.
            try
            {
                switch (charset)
                {
                    case CharsetRfc3808.Utf8: return new UTF8Encoding(false);
                    case CharsetRfc3808.IsoLatin1:
                    case CharsetRfc3808.Roman8: return Encoding.GetEncoding(28591);
                    case CharsetRfc3808.IsoLatin2: return Encoding.GetEncoding(28592);
                    case CharsetRfc3808.IsoLatinCyrillic: return Encoding.GetEncoding(28595);
                    case CharsetRfc3808.IsoLatin5: return Encoding.GetEncoding(28599);
                    case CharsetRfc3808.Shiftjis: return Encoding.GetEncoding(932);
                }
            }
            catch (Exception)
            {
            }

            // Charsets not named above, Unknown included, also end here.
            return Encoding.Default;
        }

        /// <summary>
        /// Two hex digits per byte, either case: "0A1f" gives {0x0A, 0x1F}. An odd last digit is
        /// dropped ("0A1" gives {0x0A}), and a non-hex digit throws FormatException.
        /// </summary>
        private static byte[] HexToBytes(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            return bytes;
        }

        /// <summary>A device string: its raw bytes (hex) decoded in the device charset, else the text as read.</summary>
        public static string ConvLocalizationCharsetString(string str, string hex, CharsetRfc3808 charset)
        {
            // Empty or null hex returns str unchanged, null included. Trailing NULs are trimmed so
            // padding doesn't stay in the text, and a malformed hex string throws.
            return string.IsNullOrEmpty(hex) ? str : GetEncoding(charset).GetString(HexToBytes(hex)).TrimEnd('\0');
        }

        /// <summary>Raw bytes (hex) read as UTF-8 when they are valid UTF-8, else in the PC's default encoding.</summary>
        public static string ConvHexToUtfOrOsDefaultEncodeString(string str, string hex, CharsetRfc3808 charset)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return str;
            }

            var bytes = HexToBytes(hex);
            try
            {
                // throwOnInvalidBytes makes bad UTF-8 throw instead of becoming U+FFFD;
                // DecoderFallbackException is an ArgumentException, so the catch takes it. {0xC3,
                // 0xA9} decodes here, while a lone {0xE9} falls through.
                return new UTF8Encoding(false, true).GetString(bytes).TrimEnd('\0');
            }
            catch (ArgumentException)
            {
                return Encoding.Default.GetString(bytes).TrimEnd('\0');
            }
        }

        /// <summary>A PC string as the device shows it: its bytes in the device charset, read back as text.</summary>
        public static string ConvLocalizationCharsetStringByDeviceEncoding(string org, CharsetRfc3808 charset)
        {
            var encoding = GetEncoding(charset);
            // Characters the charset can't hold come back as the encoding's replacement, so the
            // result shows what the device would keep; null becomes empty.
            return encoding.GetString(encoding.GetBytes(org ?? string.Empty));
        }

        /// <summary>A PC string as bytes in the device charset.</summary>
        public static byte[] ConvStringByCharset(string org, CharsetRfc3808 charset) => GetEncoding(charset).GetBytes(org ?? string.Empty);

        /// <summary>A PC string as the hex of its bytes in the device charset, for an OCTET STRING set.</summary>
        public static string ConvStringToHexStringByPcEncoding(string org, CharsetRfc3808 charset)
        {
            // BitConverter gives "0A-1F" for {0x0A, 0x1F}; removing the dashes leaves upper-case
            // "0A1F". A null string gives "".
            return BitConverter.ToString(ConvStringByCharset(org, charset)).Replace("-", string.Empty);
        }

        /// <summary>An error-history text from its raw bytes (hex) in the device charset; the text as read when there are none.</summary>
        public static string ConvErrorHistoryString(string org, string hex, CharsetRfc3808 charset) => ConvLocalizationCharsetString(org, hex, charset);

        /// <summary>
        /// One device byte for display. Bytes are taken as they are: the charsets the code names are
        /// decoded by their encodings afterwards.
        /// </summary>
        public static byte ConvertCharacter(byte c, bool toDevice, CharsetRfc3808 charset) => c;
    }
}

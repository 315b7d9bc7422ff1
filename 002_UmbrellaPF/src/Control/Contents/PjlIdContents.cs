/*
 * Translates between named printer queries and the two strings of each PJL request, a command
 * keyword and an option, in both directions. A single static table pairs each PjlId with a
 * two-string list, command first and option second. Every public method except GetPjlId reads that
 * table through GetPjlCommand; GetPjlId instead scans the table in reverse. GetPjlCommandBytes
 * builds a request by putting the pair between PjlSendData's prefix and suffix, and GetPjlId maps
 * a received pair back to an id, returning End when nothing matches. The class never changes the
 * table after its initializer runs, so its methods can be called in any order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace Umbrella.PF.Control.Contents
{
    public static class PjlIdContents
    {
        /// <summary>
        /// Members are numbered one after another starting at MeterRead = 0, so their position in
        /// this list sets each numeric value. Inserting a member in the middle renumbers every
        /// member after it. MeterRead is also default(PjlId), which is why GetPjlId cannot rely on
        /// the default key to signal a failed lookup.
        /// </summary>
        public enum PjlId
        {
            MeterRead = 0,
            SerialNumber,
            FirmWare,
            RomVersion,
            NotificationGroupId,
            MentenaceInfo,
            MultiStatus,
            TotalPageCount,
            ColorPageCount,
            MonoPageCount,
            Total2SidedPrintCount,
            TotalPagesPrintedFax,
            TotalPagesPrintedColorFax,
            TotalPagesPrintedMonoFax,
            TotalPagesPrinted2SidedFax,
            TotalPagesPrintedCopy,
            TotalPagesPrintedColorCopy,
            TotalPagesPrintedMonoCopy,
            TotalPagesPrinted2SidedCopy,
            TotalPagesPrintedPcPrint,
            TotalPagesPrintedColorPcPrint,
            TotalPagesPrintedMonoPcPrint,
            TotalPagesPrinted2SidedPcPrint,
            TotalPagesPrintedOtherPrint,
            TotalPagesPrinted2SidedOtherPrint,
            TotalPagesScanned,
            TotalPagesScannedAdf1Sided,
            TotalPagesScannedAdf2Sided,
            TotalPagesScannedFlatbed,
            PrintPageCount,
            DrumUnitRemainingLife,
            DrumUnitBkRemainingLife,
            DrumUnitCRemainingLife,
            DrumUnitMRemainingLife,
            DrumUnitYRemainingLife,
            PaperFeedingKit1RemainingLife,
            PaperFeedingKit2RemainingLife,
            PaperFeedingKit3RemainingLife,
            PaperFeedingKit4RemainingLife,
            PaperFeedingKit5RemainingLife,
            PaperFeedingKitMpRemainingLife,
            FuserUnitRemainingLife,
            BeltUnitRemainingLife,
            LaserUnitRemainingLife,
            DrumCount,
            DrumCountBk,
            DrumCountC,
            DrumCountM,
            DrumCountY,
            TonerInkReplaceCount,
            InkCartridgeReplaceCount,
            BkTonerInkReplaceCount,
            CTonerInkReplaceCount,
            MTonerInkReplaceCount,
            YTonerInkReplaceCount,
            DrumUnitReplaceCount,
            DrumUnitBkReplaceCount,
            DrumUnitCReplaceCount,
            DrumUnitMReplaceCount,
            DrumUnitYReplaceCount,
            PaperFeedingKit1ReplaceCount,
            PaperFeedingKit2ReplaceCount,
            PaperFeedingKit3ReplaceCount,
            PaperFeedingKit4ReplaceCount,
            PaperFeedingKit5ReplaceCount,
            PaperFeedingKitMpReplaceCount,
            FuserUnitReplaceCount,
            WasteTonerBoxReplaceCount,
            WasteTankReplaceCount,
            BeltUnitReplaceCount,
            LaserUnitReplaceCount,
            /// <summary>
            /// This id has no entry in Id2PjlDict, so passing it to GetPjlCommand, or to any method
            /// that calls it, throws KeyNotFoundException.
            /// </summary>
            StapleCartridgeReplaceCount,
            JamMpManual,
            JamTray1,
            JamTray2,
            JamTray3,
            JamTray4,
            JamTray5,
            JamInside,
            JamRear,
            Jam2Sided,
            JamTotal,
            JamAdf1Sided,
            JamAdf2Sided,
            JamMxRearCover,
            JamMx1,
            JamMx2,
            JamMx3,
            JamMx4,
            /// <summary>
            /// JamSF has no entry in Id2PjlDict, so looking it up through GetPjlCommand throws
            /// KeyNotFoundException instead of returning a command.
            /// </summary>
            JamSF,
            ErrorHistory,
            TonerInkRemainingLife,
            KTonerInkRemainingLife,
            CTonerInkRemainingLife,
            MTonerInkRemainingLife,
            YTonerInkRemainingLife,
            Coverage,
            BkCoverage,
            CCoverage,
            MCoverage,
            YCoverage,
            Status,
            BrDevStatus,
            SupplyType,
            UsbProductId,
            MacAddressWlan,
            CloudVersion,
            ChallengeKey,
            SolutionSwitchAllStatus,
            LsActivationVersion,
            LsActivationEnable,
            DeviceValidationId,
            LsActivationModelName,
            SolutionSwitchAllCapability,
            ModelCode,
            MacAddress,
            /// <summary>
            /// This member and FinishingCountOffset below have no entries in Id2PjlDict, so
            /// GetPjlCommand and every method that calls it throw KeyNotFoundException for them.
            /// </summary>
            FinishingCountStaple,
            FinishingCountOffset,
            /// <summary>
            /// End also has no table entry. GetPjlId returns it to mean that no pair matched, so it
            /// must never be given a table entry or that meaning breaks.
            /// </summary>
            End
        }

        /// <summary>
        /// Each value is a list of exactly two strings: the PJL command keyword at index 0 and its
        /// option at index 1. For example, SerialNumber maps to DINQUIRE with SERIALNUMPRN. Lookups
        /// compare these strings exactly and case-sensitively, so GetPjlId finds an id only when
        /// the received text has the same spelling and case. Ids left out of the table throw
        /// KeyNotFoundException wherever the dictionary indexer is used.
        /// </summary>
        private static readonly Dictionary<PjlId, List<string>> Id2PjlDict = new Dictionary<PjlId, List<string>>
        {
            { PjlId.MeterRead, new List<string>() { "INFO", "BRMETERREAD" } },
            { PjlId.SerialNumber, new List<string>() { "DINQUIRE", "SERIALNUMPRN" } },
            { PjlId.FirmWare, new List<string>() { "INFO", "BRFIRMWARE" } },
            { PjlId.RomVersion, new List<string>() { "RVERSION", "VERSION" } },
            { PjlId.NotificationGroupId, new List<string>() { "INFO", "BRNOTIFICATIONGROUP" } },
            { PjlId.MentenaceInfo, new List<string>() { "DEFAULT", "NOTIFYBRMAINTENANCE=ON" } },
            { PjlId.UsbProductId, new List<string>() { "DINQUIRE", "USBPRODUCTID" } },
            { PjlId.MultiStatus, new List<string>() { "INFO", "MULTISTATUS" } },
            { PjlId.MacAddress, new List<string>() { "DINQUIRE", "MACADDRESSBR" } },
            { PjlId.TotalPageCount,  new List<string>() { "DINQUIRE", "TOTALPAGE" } },
            { PjlId.ColorPageCount, new List<string>() { "DINQUIRE", "COLORPAGE" } },
            { PjlId.MonoPageCount, new List<string>() { "DINQUIRE", "MONOCHROMEPAGE" } },
            { PjlId.Total2SidedPrintCount,  new List<string>() { "DINQUIRE", "TOTALPAGEDX" } },
            { PjlId.TotalPagesPrintedFax, new List<string>() { "DINQUIRE", "FAXALLPAGES" } },
            { PjlId.TotalPagesPrintedColorFax, new List<string>() { "DINQUIRE", "FAXCOLORPAGES" } },
            { PjlId.TotalPagesPrintedMonoFax, new List<string>() { "DINQUIRE", "FAXMONOPAGES" } },
            { PjlId.TotalPagesPrinted2SidedFax, new List<string>() { "DINQUIRE", "FAXALLPAGESDX" } },
            { PjlId.TotalPagesPrintedCopy, new List<string>() { "DINQUIRE", "COPYALLPAGES" } },
            { PjlId.TotalPagesPrintedColorCopy, new List<string>() { "DINQUIRE", "COPYCOLORPAGES" } },
            { PjlId.TotalPagesPrintedMonoCopy, new List<string>() { "DINQUIRE", "COPYMONOPAGES" } },
            { PjlId.TotalPagesPrinted2SidedCopy, new List<string>() { "DINQUIRE", "COPYALLPAGESDX" } },
            { PjlId.TotalPagesPrintedPcPrint, new List<string>() { "DINQUIRE", "PRNALLPAGES" } },
            { PjlId.TotalPagesPrintedColorPcPrint, new List<string>() { "DINQUIRE", "PRNCOLORPAGES" } },
            { PjlId.TotalPagesPrintedMonoPcPrint, new List<string>() { "DINQUIRE", "PRNMONOPAGES" } },
            { PjlId.TotalPagesPrinted2SidedPcPrint, new List<string>() { "DINQUIRE", "PRNALLPAGESDX" } },
            { PjlId.TotalPagesPrintedOtherPrint, new List<string>() { "DINQUIRE", "OTHERALLPAGES" } },
            { PjlId.TotalPagesPrinted2SidedOtherPrint, new List<string>() { "DINQUIRE", "OTHERALLPAGESDX" } },
            { PjlId.TotalPagesScanned, new List<string>() { "DINQUIRE", "SCANPAGECOUNT" } },
            { PjlId.TotalPagesScannedAdf1Sided, new List<string>() { "DINQUIRE", "ADFSXCOUNT" } },
            { PjlId.TotalPagesScannedAdf2Sided, new List<string>() { "DINQUIRE", "ADFDXCOUNT" } },
            { PjlId.TotalPagesScannedFlatbed, new List<string>() { "DINQUIRE", "FBCOUNT" } },
            { PjlId.PrintPageCount, new List<string>() { "INFO", "PAGES" } },
            { PjlId.DrumUnitRemainingLife, new List<string>() { "DINQUIRE", "NEXTCAREDRM" } },
            { PjlId.DrumUnitBkRemainingLife, new List<string>() { "DINQUIRE", "NEXTCAREKDRM" } },
            { PjlId.DrumUnitCRemainingLife, new List<string>() { "DINQUIRE", "NEXTCARECDRM" } },
            { PjlId.DrumUnitMRemainingLife, new List<string>() { "DINQUIRE", "NEXTCAREMDRM" } },
            { PjlId.DrumUnitYRemainingLife, new List<string>() { "DINQUIRE", "NEXTCAREYDRM" } },
            { PjlId.PaperFeedingKit1RemainingLife, new List<string>() { "DINQUIRE", "NEXTCAREPF1" } },
            { PjlId.PaperFeedingKit2RemainingLife, new List<string>() { "DINQUIRE", "NEXTCAREPF2" } },
            { PjlId.PaperFeedingKit3RemainingLife, new List<string>() { "DINQUIRE", "NEXTCAREPF3" } },
            { PjlId.PaperFeedingKit4RemainingLife, new List<string>() { "DINQUIRE", "NEXTCAREPF4" } },
            { PjlId.PaperFeedingKit5RemainingLife, new List<string>() { "DINQUIRE", "NEXTCAREPF5" } },
            { PjlId.PaperFeedingKitMpRemainingLife, new List<string>() { "DINQUIRE", "NEXTCAREPFMP" } },
            { PjlId.FuserUnitRemainingLife, new List<string>() { "DINQUIRE", "NEXTCAREFU" } },
            { PjlId.BeltUnitRemainingLife, new List<string>() { "DINQUIRE", "NEXTCAREBL" } },
            { PjlId.LaserUnitRemainingLife, new List<string>() { "DINQUIRE", "NEXTCARESC" } },
            { PjlId.DrumCount, new List<string>() { "INFO", "DRUMLIFE" } },
            { PjlId.DrumCountBk, new List<string>() { "INFO", "KDRUMLIFE" } },
            { PjlId.DrumCountC, new List<string>() { "INFO", "CDRUMLIFE" } },
            { PjlId.DrumCountM, new List<string>() { "INFO", "MDRUMLIFE" } },
            { PjlId.DrumCountY, new List<string>() { "INFO", "YDRUMLIFE" } },
            { PjlId.TonerInkReplaceCount, new List<string>() { "DINQUIRE", "REPLACETN" } },
            { PjlId.InkCartridgeReplaceCount, new List<string>() { "DINQUIRE", "REPLACECRT" } },
            { PjlId.BkTonerInkReplaceCount, new List<string>() { "DINQUIRE", "REPLACETNK" } },
            { PjlId.CTonerInkReplaceCount, new List<string>() { "DINQUIRE", "REPLACETNC" } },
            { PjlId.MTonerInkReplaceCount, new List<string>() { "DINQUIRE", "REPLACETNM" } },
            { PjlId.YTonerInkReplaceCount, new List<string>() { "DINQUIRE", "REPLACETNY" } },
            { PjlId.DrumUnitReplaceCount, new List<string>() { "DINQUIRE", "REPLACEDRM" } },
            { PjlId.DrumUnitBkReplaceCount, new List<string>() { "DINQUIRE", "REPLACEKDRM" } },
            { PjlId.DrumUnitCReplaceCount, new List<string>() { "DINQUIRE", "REPLACECDRM" } },
            { PjlId.DrumUnitMReplaceCount, new List<string>() { "DINQUIRE", "REPLACEMDRM" } },
            { PjlId.DrumUnitYReplaceCount, new List<string>() { "DINQUIRE", "REPLACEYDRM" } },
            { PjlId.PaperFeedingKit1ReplaceCount, new List<string>() { "DINQUIRE", "REPLACEPF1" } },
            { PjlId.PaperFeedingKit2ReplaceCount, new List<string>() { "DINQUIRE", "REPLACEPF2" } },
            { PjlId.PaperFeedingKit3ReplaceCount, new List<string>() { "DINQUIRE", "REPLACEPF3" } },
            { PjlId.PaperFeedingKit4ReplaceCount, new List<string>() { "DINQUIRE", "REPLACEPF4" } },
            { PjlId.PaperFeedingKit5ReplaceCount, new List<string>() { "DINQUIRE", "REPLACEPF5" } },
            { PjlId.PaperFeedingKitMpReplaceCount, new List<string>() { "DINQUIRE", "REPLACEPFMP" } },
            { PjlId.FuserUnitReplaceCount, new List<string>() { "DINQUIRE", "REPLACEFU" } },
            { PjlId.WasteTonerBoxReplaceCount, new List<string>() { "DINQUIRE", "REPLACETP" } },
            { PjlId.WasteTankReplaceCount, new List<string>() { "DINQUIRE", "REPLACEWINK" } },
            { PjlId.BeltUnitReplaceCount, new List<string>() { "DINQUIRE", "REPLACEBL" } },
            { PjlId.LaserUnitReplaceCount, new List<string>() { "DINQUIRE", "REPLACESC" } },
            { PjlId.JamMpManual, new List<string>() { "DINQUIRE", "JAMCOUNTMPM" } },
            { PjlId.JamTray1, new List<string>() { "DINQUIRE", "JAMCOUNTT1" } },
            { PjlId.JamTray2, new List<string>() { "DINQUIRE", "JAMCOUNTT2" } },
            { PjlId.JamTray3, new List<string>() { "DINQUIRE", "JAMCOUNTT3" } },
            { PjlId.JamTray4, new List<string>() { "DINQUIRE", "JAMCOUNTT4" } },
            { PjlId.JamTray5, new List<string>() { "DINQUIRE", "JAMCOUNTT5" } },
            { PjlId.JamInside, new List<string>() { "DINQUIRE", "JAMCOUNTINSIDE" } },
            { PjlId.JamRear, new List<string>() { "DINQUIRE", "JAMCOUNTREAR" } },
            { PjlId.Jam2Sided, new List<string>() { "DINQUIRE", "JAMCOUNTDX" } },
            { PjlId.JamTotal, new List<string>() { "DINQUIRE", "JAMCOUNT" } },
            { PjlId.JamAdf1Sided, new List<string>() { "DINQUIRE", "ADFSXJAMCOUNT" } },
            { PjlId.JamAdf2Sided, new List<string>() { "DINQUIRE", "ADFDXJAMCOUNT" } },
            { PjlId.JamMxRearCover, new List<string>() { "DINQUIRE", "JAMCOUNTMXR" } },
            { PjlId.JamMx1, new List<string>() { "DINQUIRE", "JAMCOUNTMX1" } },
            { PjlId.JamMx2, new List<string>() { "DINQUIRE", "JAMCOUNTMX2" } },
            { PjlId.JamMx3, new List<string>() { "DINQUIRE", "JAMCOUNTMX3" } },
            { PjlId.JamMx4, new List<string>() { "DINQUIRE", "JAMCOUNTMX4" } },
            { PjlId.ErrorHistory, new List<string>() { "INFO", "ERRORHISTORYUSER" } },
            { PjlId.TonerInkRemainingLife, new List<string>() { "DINQUIRE", "REMAINTONER" } },
            { PjlId.KTonerInkRemainingLife, new List<string>() { "DINQUIRE", "REMAINKTONER" } },
            { PjlId.CTonerInkRemainingLife, new List<string>() { "DINQUIRE", "REMAINCTONER" } },
            { PjlId.MTonerInkRemainingLife, new List<string>() { "DINQUIRE", "REMAINMTONER" } },
            { PjlId.YTonerInkRemainingLife, new List<string>() { "DINQUIRE", "REMAINYTONER" } },
            { PjlId.Coverage, new List<string>() { "DINQUIRE", "COVERAGE" } },
            { PjlId.BkCoverage, new List<string>() { "DINQUIRE", "KCOVERAGE" } },
            { PjlId.CCoverage, new List<string>() { "DINQUIRE", "CCOVERAGE" } },
            { PjlId.MCoverage, new List<string>() { "DINQUIRE", "MCOVERAGE" } },
            { PjlId.YCoverage, new List<string>() { "DINQUIRE", "YCOVERAGE" } },
            { PjlId.Status, new List<string>() { "INFO", "STATUS" } },
            { PjlId.BrDevStatus, new List<string>() { "INFO", "BRDEVSTATUS" } },
            { PjlId.SupplyType, new List<string>() { "DINQUIRE", "SUPPLYTYPE" } },
            { PjlId.MacAddressWlan, new List<string>() { "DINQUIRE", "WMACADDRESSBR" } },
            { PjlId.CloudVersion, new List<string>() { "DINQUIRE", "CLOUDMODELVERSION" } },
            { PjlId.ChallengeKey, new List<string>() { "DINQUIRE", "CHALLENGE" } },
            { PjlId.SolutionSwitchAllStatus, new List<string>() { "INFO","ALLSSW" } },
            { PjlId.LsActivationVersion, new List<string>() { "DINQUIRE", "LSACTIVATIONVERSION" } },
            { PjlId.LsActivationEnable, new List<string>() { "DINQUIRE", "LSACTIVATIONENABLE" } },
            { PjlId.LsActivationModelName, new List<string>() { "DINQUIRE", "CLOUDMODELNAME" } },
            { PjlId.DeviceValidationId, new List<string>() {"DINQUIRE", "DEVICEVALIDATIONID" } },
            { PjlId.SolutionSwitchAllCapability, new List<string>() { "INFO","ALLSSWCAPABILITY" } },
            {PjlId.ModelCode, new  List<string>(){ "DINQUIRE","BRMODELCODE" }}
        };

        /// <summary>
        /// Returns the live list stored in the table, not a copy, because List is a reference type.
        /// Any caller that edits the returned list changes what every later lookup for that id
        /// sees.
        /// </summary>
        public static List<string> GetPjlCommand(PjlId id)
        {
            // The dictionary indexer throws KeyNotFoundException for ids with no entry, such as
            // End, JamSF or StapleCartridgeReplaceCount. It never returns null for them.
            return Id2PjlDict[id];
        }

        /// <summary>
        /// Get Response Value
        /// </summary>
        /// <param name="id">id</param>
        /// <returns>Pjl Data</returns>
        public static PjlData GetPjlValue(PjlId id)
        {
            // Returns null when the entry does not hold exactly two strings, so callers must
            // handle a null result. Ids that are missing from the table still throw inside
            // GetPjlCommand before this check is reached.
            if (GetPjlCommand(id).Count != 2)
            {
                return null;
            }
            // The PjlData object is built from the id alone; the command strings are not passed to
            // it here.
            return new PjlData(id);
        }

        /// <summary>
        /// Returns the command keyword only, which is the first of the two strings. For
        /// TotalPageCount this is DINQUIRE, and for PrintPageCount it is INFO.
        /// </summary>
        public static string GetPjlCommandType(PjlId pjlId)
        {
            var pjlIdCommand = PjlIdContents.GetPjlCommand(pjlId);
            // A malformed entry gives an empty string instead of null. Callers comparing the
            // result with a keyword therefore get a simple mismatch rather than a null reference.
            if (pjlIdCommand.Count != 2)
            {
                return string.Empty;
            }
            return pjlIdCommand[0];
        }

        /// <summary>
        /// Builds the full request to send to the device: the prefix bytes, then the command
        /// keyword, a single space, the option, and finally the suffix bytes. The keyword and
        /// option are encoded as UTF-8.
        /// </summary>
        public static byte[] GetPjlCommandBytes(PjlId pjlId)
        {
            var pjlIdCommand = PjlIdContents.GetPjlCommand(pjlId);
            // Returns null, not an empty array, when the entry does not hold exactly two strings.
            if (pjlIdCommand.Count != 2)
            {
                return null;
            }
            // The space after the keyword is what separates command from option; dropping it would
            // join the two strings into one word. For SerialNumber the middle bytes spell
            // "DINQUIRE SERIALNUMPRN", and for MentenaceInfo they spell "DEFAULT
            // NOTIFYBRMAINTENANCE=ON". Concat is lazy, so nothing is copied until ToArray gathers
            // the pieces into a single new array.
            return PjlSendData.PjlPrefix.Concat(Encoding.UTF8.GetBytes($"{pjlIdCommand[0]} ")).Concat(Encoding.UTF8.GetBytes(pjlIdCommand[1])).Concat(PjlSendData.PjlSuffix).ToArray();
        }

        /// <summary>
        /// Reverse lookup from a received command and option to its id. Both strings must match one
        /// table entry exactly, case included. For example, "INFO" with "STATUS" gives Status,
        /// while "info" with "STATUS" gives End.
        /// </summary>
        public static PjlId GetPjlId(string command, string option)
        {
            // FirstOrDefault walks the dictionary's entries and stops at the first one whose
            // keyword and option both equal the inputs. If none match, it yields the default
            // KeyValuePair, whose Key is MeterRead (0) and whose Value is null.
            var result = Id2PjlDict.FirstOrDefault(x => x.Value[0] == command && x.Value[1] == option);

            // Without this check, an unmatched pair would come back as MeterRead, because that is
            // the default key. A real match can never equal the default, since every stored Value
            // is a non-null list.
            if (result.Equals(default(KeyValuePair<PjlId, List<string>>)))
            {
                // End is the no-match result, so callers must test for End before using the id.
                return PjlId.End;
            }

            return result.Key;
        }

        /// <summary>
        /// Returns true only when the command keyword is SET or DEFAULT. In this table only
        /// MentenaceInfo uses DEFAULT and no entry uses SET, so MentenaceInfo is the only current
        /// id that returns true.
        /// </summary>
        public static bool CanGetUnsupported(PjlId pjlId)
        {
            var pjlIdCommand = PjlIdContents.GetPjlCommand(pjlId);
            // A malformed entry returns false, the same answer as an ordinary query id such as one
            // using DINQUIRE or INFO.
            if (pjlIdCommand.Count != 2)
            {
                return false;
            }
            // The comparison is exact and case-sensitive, so a keyword stored as "Set" or
            // "default" would not count.
            return (pjlIdCommand[0] == "SET" || pjlIdCommand[0] == "DEFAULT");
        }
    }
}

using System.Xml.Serialization;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model
{
    /// <summary>
    /// The device's capability document (/phoenix/capabilities): its General part names the web-API
    /// functions the device offers, its Serio part the copy and scan features.
    /// </summary>
    [XmlRoot("MfpCapabilities", Namespace = BDI)]
    public class BrMfpCapabilities : BrXmlRootElement, IBrCapabilities
    {
        /// <summary>
        /// This is the document's XML namespace. Every element here is read under it, so a reply in
        /// any other namespace deserializes nothing.
        /// </summary>
        public const string BDI = "http://schemas.brother.info/mfc/controller/phx/2013/04/deviceinfoschemakeywords";

        /// <summary>
        /// This maps the prefix "bdi" to BDI, so written XML carries bdi: prefixes rather than
        /// generated ones.
        /// </summary>
        public static readonly XmlSerializerNamespaces NAMESPACE_DICTIONARY = new XmlSerializerNamespaces(new[] { new System.Xml.XmlQualifiedName("bdi", BDI) });

        [XmlElement(ElementName = "General", Namespace = BDI)]
        public BrBdiGeneral General { get; set; }

        [XmlElement(ElementName = "Serio", Namespace = BDI)]
        public BrBdiSerio Serio { get; set; }

        /// <summary>A document without its General part tells nothing of the device.</summary>
        public override bool isSuccess()
        {
            // A missing Serio part still counts as success. Only General is required.
            return General != null;
        }

        /// <summary>
        /// A null General answers false through the null-conditional, so none of these ever throws
        /// on a bare document.
        /// </summary>
        public bool SupportDPK() => General?.GetBdiDPK() != null;
        public bool SupportDataPort() => General?.GetBdiDataPort() != null;
        public bool SupportAction() => General?.GetBdiAction() != null;
        public bool SupportPjl() => General?.GetBdiPjl() != null;
        public bool SupportFirmware() => General?.GetBdiFirmware() != null;
    }

    public enum BrPsfFeatureName
    {
        PageOutputColor,
        PageOutputQuality,
        DocumentInputBin,
        DocumentNup,
        PageOrientation,
        DocumentDuplex,
        DocumentCollate,
        DocumentLoader,
        Density,
        Contrast,
        ImageFileTransferProtocol,
        PageResolution,
        JpegQuality,
        FileType,
        PageMediaSize,
    }

    public enum BrPsfParameterDefName
    {
        PageScalingScale,
        DocumentCopiesAllPage,
        RecordId,
        Name,
        SortString,
    }
}

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic
{
    using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model;

    public static class BrConstrainedHelper
    {
        /// <summary>
        /// A copy or scan-and-send part that is constrained passes its constraint down to the
        /// options of its lists that name none of their own.
        /// </summary>
        public static void UpdateChild(BrMfpCapabilities caps)
        {
            // Either of Serio or its copy part may be absent. A missing part is skipped rather
            // than treated as an error.
            var copy = caps.Serio?.BdiCopy;
            if (copy != null)
            {
                Update(copy.BdiScan, copy.Constrained);
                Update(copy.BdiPrint, copy.Constrained);
            }
            var scanAndSend = caps.Serio?.BdiScanAndSend;
            if (scanAndSend != null)
            {
                Update(scanAndSend.BdiScan, scanAndSend.Constrained);
                Update(scanAndSend.BdiImageSend, scanAndSend.Constrained);
            }
        }

        private static void Update(BrPsfLists lists, string constrained)
        {
            // An empty or null parent constraint has nothing to pass down, so the lists are left
            // as they are.
            if (lists?.PsfFeatureList == null || string.IsNullOrEmpty(constrained))
            {
                return;
            }
            foreach (var feature in lists.PsfFeatureList)
            {
                // A feature without an option list is walked as empty.
                foreach (var option in feature.PsfOptionList ?? new System.Collections.Generic.List<BrPsfOption>())
                {
                    // An option's own constraint wins, and only blank ones inherit. Calling
                    // UpdateChild twice therefore changes nothing the second time.
                    if (string.IsNullOrEmpty(option.Constrained))
                    {
                        option.Constrained = constrained;
                    }
                }
            }
        }
    }
}

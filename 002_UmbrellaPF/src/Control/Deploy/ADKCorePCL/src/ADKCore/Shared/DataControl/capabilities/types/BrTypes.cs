namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types
{
    // The values of the capability document's features; each is read from the device's keyword
    // through its table in BrEnumDictionaries, Unknown when it names none of them.
    public enum BrConstrained { Unknown, Other }
    public enum BrContrast { Unknown }
    public enum BrDensity { Unknown }
    public enum BrDocumentCollate { Unknown }
    public enum BrDocumentDuplex { Unknown }
    public enum BrDocumentInputBin { Unknown }
    public enum BrDocumentLoader { Unknown }
    public enum BrDocumentNup { Unknown }
    public enum BrImageFileTransferProtocol { Unknown }
    public enum BrJpegQuality { Unknown }
    public enum BrPageMediaSize { Unknown }
    public enum BrPageOrientation { Unknown }
    public enum BrPageOutputColor { Unknown }
    public enum BrPageOutputQuality { Unknown }
    public enum BrPageResolution { Unknown }
    public enum BrPhoenixFileType { Unknown }
}

using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities
{
    /// <summary>Which of the web API's functions the device offers, as its capability document tells.</summary>
    public interface IBrCapabilities
    {
        /// <summary>
        /// The shown implementation answers false for each of these when the document lacks its
        /// General part or the matching element.
        /// </summary>
        bool SupportDPK();
        bool SupportDataPort();
        bool SupportAction();
        bool SupportPjl();
        bool SupportFirmware();
    }

    /// <summary>A part of the capability document that writes itself as JSON.</summary>
    public interface IBrCapsBase
    {
        BrJsonObject toJsonObject();
    }

    public interface IBrConstrainedCaps
    {
        types.BrConstrained GetConstrained();
    }

    public interface IBrNameBdiType<T>
    {
        T getType();
    }

    /// <summary>
    /// These add nothing to IBrCapsBase. They only type each part of the capability document, so a
    /// part cannot be passed where another is expected.
    /// </summary>
    public interface IBrSerioCapabilities : IBrCapsBase { }
    public interface IBrSerioCopyCaps : IBrCapsBase { }
    public interface IBrSerioScanAndSendCaps : IBrCapsBase { }
    public interface IBrSerioPrintCaps : IBrCapsBase { }
    public interface IBrSerioScanCaps : IBrCapsBase { }
    public interface IBrSerioImageSendCaps : IBrCapsBase { }
    public interface IBrScaleCaps : IBrCapsBase { }
    public interface IBrPhoneNumberCaps : IBrCapsBase { }
    public interface IBrPhoneNameCaps : IBrCapsBase { }
    public interface IBrFaxCaps : IBrCapsBase { }
    public interface IBrPhoneBookCaps : IBrCapsBase { }
    /// <summary>
    /// Both phone-book kinds stay IBrPhoneBookCaps, so code that takes a phone book accepts either
    /// kind.
    /// </summary>
    public interface IBrGeneralPhoneBookCaps : IBrPhoneBookCaps { }
    public interface IBrGroupPhoneBookCaps : IBrPhoneBookCaps { }
}

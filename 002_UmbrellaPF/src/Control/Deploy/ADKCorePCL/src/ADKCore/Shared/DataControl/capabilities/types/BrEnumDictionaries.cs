/*
 * Holds public static lookup tables between capability enums and their text, and parses the
 * constraint text of PSF elements. Each table is created empty at type initialization and is a
 * public, writable field. Lookups through a table therefore find only the entries some code has
 * added. NameValueOf is the path taken by GetConstrained on BrPsfOption and BrBdiCopy.
 */
using System.Collections.Generic;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types {

    //--------------------------------------------------------------------------------
	public static class  BrEnumDictionaries {
        #region Setting
        /// <summary>
        /// Read by NameValueOf; its entries decide which constraint texts map to which
        /// BrConstrained values.
        /// </summary>
        public static Dictionary<BrConstrained, string>				   ConstrainedTable				 = new Dictionary<BrConstrained, string>();
        /// <summary>
        /// Keys are enum members and values their text, so one member has exactly one text, while
        /// two members may share a text.
        /// </summary>
        public static Dictionary<BrContrast, string>                   ContrastTable                 = new Dictionary<BrContrast, string>();
        public static Dictionary<BrDensity, string>                    DensityTable                  = new Dictionary<BrDensity, string>();
        public static Dictionary<BrDocumentCollate, string>            DocumentCollateTable          = new Dictionary<BrDocumentCollate, string>();
        public static Dictionary<BrDocumentDuplex, string>			   DocumentDuplexTable           = new Dictionary<BrDocumentDuplex, string>();
        public static Dictionary<BrDocumentInputBin, string>		   DocumentInputBinTable		 = new Dictionary<BrDocumentInputBin,string>();
        public static Dictionary<BrDocumentLoader, string>		       DocumentLoaderTable			 = new Dictionary<BrDocumentLoader,string>();
        public static Dictionary<BrDocumentNup, string>                DocumentNupTable              = new Dictionary<BrDocumentNup, string>();
        public static Dictionary<BrImageFileTransferProtocol, string>  ImageFileTransferProtocolTable = new Dictionary<BrImageFileTransferProtocol,string>();
        public static Dictionary<BrJpegQuality, string>                JpegQualityTable              = new Dictionary<BrJpegQuality, string>();
        public static Dictionary<BrPageMediaSize, string>              PageMediaSizeTable            = new Dictionary<BrPageMediaSize, string>();
        public static Dictionary<BrPageOrientation, string>            PageOrientationTable          = new Dictionary<BrPageOrientation, string>();
        public static Dictionary<BrPageOutputColor, string>            PageOutputColorTable          = new Dictionary<BrPageOutputColor, string>();
        public static Dictionary<BrPageOutputQuality, string>          PageOutputQualityTable        = new Dictionary<BrPageOutputQuality, string>();
        public static Dictionary<BrPageResolution, string>             PageResolutionTable           = new Dictionary<BrPageResolution, string>();
        public static Dictionary<BrPhoenixFileType, string>            PhoenixFileTypeTable          = new Dictionary<BrPhoenixFileType, string>();
		#endregion
	} // class

    //--------------------------------------------------------------------------------
    public static class BrConstrainedExtend {
        //--------------------------------------------------------------------------------
        public static BrConstrained NameValueOf(string name) {
            // Null and empty text are both treated as an absent attribute and return Unknown
            // without touching the table.
            if(string.IsNullOrEmpty(name)) {
                return BrConstrained.Unknown;
            }
            // Any non-empty text goes to the table lookup with Other passed as the default value.
            // Unknown is thus reserved for the absent case, and Other is the value offered for
            // text the lookup cannot resolve.
            return BrTool.GetEnumFromString(name, BrEnumDictionaries.ConstrainedTable, BrConstrained.Other);
        }//NameValueOf
        //--------------------------------------------------------------------------------
    }// BrConstrainedExtend 
} // namespace

/*
 * Builds typed capability lists for printing, scanning and image sending from a device model's PSF
 * feature and parameter-definition lists, and writes them out as JSON. Each capability has a pair
 * of getters: the WithAltItem form finds the first feature of a given name in PsfFeatureList and
 * passes it to ListOf along with every value of the matching enum, its Unknown value and an enum
 * dictionary; the plain form removes Unknown from that collection and narrows it through
 * GetLocalList. Page resolution is found one level deeper, inside the option for a chosen output
 * color. The JSON methods call the getters again each time and write both forms of each capability
 * into one shared BrJsonObject, so no result is cached between calls.
 */
using System;
using System.Collections.Generic;

using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model {
    /// <summary>
    /// Holds the parsed PSF data and serves it through three capability interfaces; the inherited
    /// JsonKey overloads build the JSON key names.
    /// </summary>
    public class BrPsfLists : BrXmlBase, IBrSerioPrintCaps, IBrSerioScanCaps, IBrSerioImageSendCaps {
        /// <summary>
        /// Searched again by FindFirstOf on each WithAltItem call, so changes made to this list
        /// show up in the next result. Only the first feature with a given name is ever used.
        /// </summary>
        public List<BrPsfFeature> PsfFeatureList { get; set; }
        /// <summary>
        /// Read only by GetPageScalingScale and GetDocumentCopiesAllPage, again taking the first
        /// entry with the requested name.
        /// </summary>
        public List<BrPsfParameterDef> PsfParameterDefList { get; set; }

        #region Custum area

        /// <summary>
        /// Returns the list object held by the property, so changes a caller makes to it also
        /// change what later getters read.
        /// </summary>
        public List<BrPsfFeature> GetPsfFeatureList() {
            return this.PsfFeatureList;
        }


        //**********************************************************************************
        //  IBrSerioPrintCaps
        //**********************************************************************************

        private List<E> GetLocalList<E>(BrSerioNameAltItemListCollection<E> altList) where E : struct, IFormattable, IComparable {
            // Applies three steps in a fixed order: WithoutConstrained, then WithoutAlternate,
            // then OfName, which turns the collection into a plain List<E>. Callers remove Unknown
            // with WithoutName before calling this.
            return altList.WithoutConstrained().WithoutAlternate().OfName();
        }
        private List<E> GetLocalList<E>(BrSerioNameAltItemListCollection<E> altList, bool trueIfWithoutAlternate) where E : struct, IFormattable, IComparable {
            // With false, only the WithoutAlternate step is skipped. The constrained filter and
            // the OfName step still run.
            return trueIfWithoutAlternate ? GetLocalList<E>(altList) : altList.WithoutConstrained().OfName();
        }

        public List<BrPageOutputColor> GetPageOutputColorList() {
            // The Unknown entry is removed before GetLocalList runs, so that value never reaches
            // the returned list by this path.
            return GetLocalList<BrPageOutputColor>(GetPageOutputColorListWithAltItem().WithoutName(BrPageOutputColor.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrPageOutputColor> GetPageOutputColorListWithAltItem() {
            // The result of FindFirstOf goes to ListOf without a null check here. How a missing
            // feature is handled therefore depends on ListOf, unlike
            // GetPageResolutionListWithAltItem, which checks at each step.
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.PageOutputColor);
            return new BrSerioNameAltItemListCollection<BrPageOutputColor>().ListOf<BrPageOutputColor>(feature, BrTool.GetEnumValues<BrPageOutputColor>(), BrPageOutputColor.Unknown, types.BrEnumDictionaries.PageOutputColorTable);
        }

        public List<BrPageOutputQuality> GetPageOutputQualityList() {
            return GetLocalList<BrPageOutputQuality>(GetPageOutputQualityListWithAltItem().WithoutName(BrPageOutputQuality.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrPageOutputQuality> GetPageOutputQualityListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.PageOutputQuality);
            return new BrSerioNameAltItemListCollection<BrPageOutputQuality>().ListOf<BrPageOutputQuality>(feature, BrTool.GetEnumValues<BrPageOutputQuality>(), BrPageOutputQuality.Unknown, types.BrEnumDictionaries.PageOutputQualityTable);
        }

        public BrSerioNameAltItemListCollection<BrDocumentInputBin> GetDocumentInputBinListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.DocumentInputBin);
            return new BrSerioNameAltItemListCollection<BrDocumentInputBin>().ListOf<BrDocumentInputBin>(feature, BrTool.GetEnumValues<BrDocumentInputBin>(), BrDocumentInputBin.Unknown, types.BrEnumDictionaries.DocumentInputBinTable);
        }

        /// <summary>
        /// BrPsfParameterDef is returned as IBrScaleCaps. The caller's defaultValue is returned
        /// only when no definition with this name exists; the JSON code passes null so that case
        /// writes null.
        /// </summary>
        public IBrScaleCaps GetPageScalingScale(IBrScaleCaps defaultValue) {
            var paramDef = BrPsfParameterDef.FindFirstOf(PsfParameterDefList, BrPsfParameterDefName.PageScalingScale);
            return paramDef != null ? paramDef : defaultValue;
        }

        public List<BrDocumentNup> GetDocumentNupList() {
            return GetLocalList<BrDocumentNup>(GetDocumentNupListWithAltItem().WithoutName(BrDocumentNup.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrDocumentNup> GetDocumentNupListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.DocumentNup);
            return new BrSerioNameAltItemListCollection<BrDocumentNup>().ListOf<BrDocumentNup>(feature, BrTool.GetEnumValues<BrDocumentNup>(), BrDocumentNup.Unknown, types.BrEnumDictionaries.DocumentNupTable);
        }

        public List<BrPageOrientation> GetPageOrientationList() {
            return GetLocalList<BrPageOrientation>(GetPageOrientationListWithAltItem().WithoutName(BrPageOrientation.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrPageOrientation> GetPageOrientationListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.PageOrientation);
            return new BrSerioNameAltItemListCollection<BrPageOrientation>().ListOf<BrPageOrientation>(feature, BrTool.GetEnumValues<BrPageOrientation>(), BrPageOrientation.Unknown, types.BrEnumDictionaries.PageOrientationTable);
        }

        public List<BrDocumentDuplex> GetDocumentDuplexList() {
            return GetLocalList<BrDocumentDuplex>(GetDocumentDuplexListWithAltItem().WithoutName(BrDocumentDuplex.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrDocumentDuplex> GetDocumentDuplexListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.DocumentDuplex);
            return new BrSerioNameAltItemListCollection<BrDocumentDuplex>().ListOf<BrDocumentDuplex>(feature, BrTool.GetEnumValues<BrDocumentDuplex>(), BrDocumentDuplex.Unknown, types.BrEnumDictionaries.DocumentDuplexTable);
        }

        public List<BrDocumentCollate> GetDocumentCollateList() {
            return GetLocalList<BrDocumentCollate>(GetDocumentCollateListWithAltItem().WithoutName(BrDocumentCollate.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrDocumentCollate> GetDocumentCollateListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.DocumentCollate);
            return new BrSerioNameAltItemListCollection<BrDocumentCollate>().ListOf<BrDocumentCollate>(feature, BrTool.GetEnumValues<BrDocumentCollate>(), BrDocumentCollate.Unknown, types.BrEnumDictionaries.DocumentCollateTable);
        }

        /// <summary>
        /// Follows the same lookup as GetPageScalingScale but with the DocumentCopiesAllPage name.
        /// A missing definition yields the given defaultValue.
        /// </summary>
        public IBrScaleCaps GetDocumentCopiesAllPage(IBrScaleCaps defaultValue) {
            var paramDef = BrPsfParameterDef.FindFirstOf(PsfParameterDefList, BrPsfParameterDefName.DocumentCopiesAllPage);
            return paramDef != null ? paramDef : defaultValue;
        }

        //**********************************************************************************
        //  IBrSerioScanCaps
        //**********************************************************************************

        public List<BrDocumentLoader> GetDocumentLoaderList() {
            // Uses the same Unknown-removal and GetLocalList chain as the print getters, applied
            // to the DocumentLoader feature.
            return GetLocalList<BrDocumentLoader>(GetDocumentLoaderListWithAltItem().WithoutName(BrDocumentLoader.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrDocumentLoader> GetDocumentLoaderListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.DocumentLoader);
            return new BrSerioNameAltItemListCollection<BrDocumentLoader>().ListOf<BrDocumentLoader>(feature, BrTool.GetEnumValues<BrDocumentLoader>(), BrDocumentLoader.Unknown, types.BrEnumDictionaries.DocumentLoaderTable);
        }

        public List<BrDensity> GetDensityList() {
            return GetLocalList<BrDensity>(GetDensityListWithAltItem().WithoutName(BrDensity.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrDensity> GetDensityListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.Density);
            return new BrSerioNameAltItemListCollection<BrDensity>().ListOf<BrDensity>(feature, BrTool.GetEnumValues<BrDensity>(), BrDensity.Unknown, types.BrEnumDictionaries.DensityTable);
        }

        public List<BrContrast> GetContrastList() {
            return GetLocalList<BrContrast>(GetContrastListWithAltItem().WithoutName(BrContrast.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrContrast> GetContrastListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.Contrast);
            return new BrSerioNameAltItemListCollection<BrContrast>().ListOf<BrContrast>(feature, BrTool.GetEnumValues<BrContrast>(), BrContrast.Unknown, types.BrEnumDictionaries.ContrastTable);
        }

        //**********************************************************************************
        // IBrSerioImageSendCaps
        //**********************************************************************************

        public List<BrImageFileTransferProtocol> GetImageFileTransferProtocolList() {
            return GetLocalList<BrImageFileTransferProtocol>(GetImageFileTransferProtocolListWithAltItem().WithoutName(BrImageFileTransferProtocol.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrImageFileTransferProtocol> GetImageFileTransferProtocolListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.ImageFileTransferProtocol);
            return new BrSerioNameAltItemListCollection<BrImageFileTransferProtocol>().ListOf<BrImageFileTransferProtocol>(feature, BrTool.GetEnumValues<BrImageFileTransferProtocol>(), BrImageFileTransferProtocol.Unknown, types.BrEnumDictionaries.ImageFileTransferProtocolTable);
        }

        public List<BrPageResolution> GetPageResolutionList(BrPageOutputColor pageOutputColor) {
            // Always narrows with the WithoutAlternate step, because the single-argument
            // GetLocalList is used.
            return GetLocalList<BrPageResolution>(GetPageResolutionListWithAltItem(pageOutputColor).WithoutName(BrPageResolution.Unknown));
        }
        public List<BrPageResolution> GetPageResolutionList(BrPageOutputColor pageOutputColor, bool trueIfWithoutAlternate) {
            // Lets the caller keep alternate items by passing false. The JSON writer uses only the
            // other overload.
            return GetLocalList<BrPageResolution>(GetPageResolutionListWithAltItem(pageOutputColor).WithoutName(BrPageResolution.Unknown), trueIfWithoutAlternate);
        }

        /// <summary>
        /// Resolutions depend on output color, so the lookup goes four levels deep: the
        /// PageOutputColor feature, then that feature's option for the given color, then the
        /// option's BDI resolution block, then the PageResolution feature inside that block. If any
        /// level is missing, the result is a collection built only from BrPageResolution.Unknown.
        /// For example, if the device lists the PageOutputColor feature but has no option for the
        /// requested color, the method returns at the second check and never reads a resolution.
        /// </summary>
        public BrSerioNameAltItemListCollection<BrPageResolution> GetPageResolutionListWithAltItem(BrPageOutputColor pageOutputColor) {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.PageOutputColor);
            if (feature == null) {
                return new BrSerioNameAltItemListCollection<BrPageResolution>(BrPageResolution.Unknown);
            }

            // The color enum value is turned into the option name through the same table that
            // GetPageOutputColorListWithAltItem passes to ListOf.
            var parentName = types.BrEnumDictionaries.PageOutputColorTable[pageOutputColor];
            var option = BrPsfOption.FindFirstOf(feature.GetPsfOptionList(), parentName);
            if (option == null) {
                return new BrSerioNameAltItemListCollection<BrPageResolution>(BrPageResolution.Unknown);
            }

            var optionBdi = option.GetBdiResolution();
            if (optionBdi == null) {
                return new BrSerioNameAltItemListCollection<BrPageResolution>(BrPageResolution.Unknown);
            }

            var optionFeature = BrPsfFeature.FindFirstOf(optionBdi.GetPsfFeatureList(), BrPsfFeatureName.PageResolution);
            if (optionFeature == null) {
                return new BrSerioNameAltItemListCollection<BrPageResolution>(BrPageResolution.Unknown);
            }
            // Only the PageResolution feature nested under that color's option is passed to
            // ListOf. Any top-level PageResolution feature in PsfFeatureList is not consulted.
            return new BrSerioNameAltItemListCollection<BrPageResolution>().ListOf<BrPageResolution>(optionFeature, BrTool.GetEnumValues<BrPageResolution>(), BrPageResolution.Unknown, types.BrEnumDictionaries.PageResolutionTable);
        }

        public List<BrJpegQuality> GetJpegQualityList() {
            return GetLocalList<BrJpegQuality>(GetJpegQualityListWithAltItem().WithoutName(BrJpegQuality.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrJpegQuality> GetJpegQualityListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.JpegQuality);
            return new BrSerioNameAltItemListCollection<BrJpegQuality>().ListOf<BrJpegQuality>(feature, BrTool.GetEnumValues<BrJpegQuality>(), BrJpegQuality.Unknown, types.BrEnumDictionaries.JpegQualityTable);
        }

        /// <summary>
        /// The public name says FileType while the enum and the dictionary are BrPhoenixFileType.
        /// The JSON key is taken from the enum type, not from this method's name.
        /// </summary>
        public List<BrPhoenixFileType> GetFileTypeList() {
            return GetLocalList<BrPhoenixFileType>(GetFileTypeListWithAltItem().WithoutName(BrPhoenixFileType.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrPhoenixFileType> GetFileTypeListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.FileType);
            return new BrSerioNameAltItemListCollection<BrPhoenixFileType>().ListOf<BrPhoenixFileType>(feature, BrTool.GetEnumValues<BrPhoenixFileType>(), BrPhoenixFileType.Unknown, types.BrEnumDictionaries.PhoenixFileTypeTable);
        }

        public List<BrPageMediaSize> GetPageMediaSizeList() {
            return GetLocalList<BrPageMediaSize>(GetPageMediaSizeListWithAltItem().WithoutName(BrPageMediaSize.Unknown));
        }

        public BrSerioNameAltItemListCollection<BrPageMediaSize> GetPageMediaSizeListWithAltItem() {
            var feature = BrPsfFeature.FindFirstOf(PsfFeatureList, BrPsfFeatureName.PageMediaSize);
            return new BrSerioNameAltItemListCollection<BrPageMediaSize>().ListOf<BrPageMediaSize>(feature, BrTool.GetEnumValues<BrPageMediaSize>(), BrPageMediaSize.Unknown, types.BrEnumDictionaries.PageMediaSizeTable);
        }


        //**********************************************************************************
        // JSON
        //**********************************************************************************

        public BrJsonObject toJsonObject() {
            // The three section writers fill this one object in order: print, then scan, then
            // image send. Their return values are ignored here, and only this object's final
            // Length decides the result.
            BrJsonObject jsonObject = new BrJsonObject();
            ToJsonObjectPrint(jsonObject);
            ToJsonObjectScan(jsonObject);
            ToJsonObjectImageSend(jsonObject);

            // Returns null rather than an empty object when nothing was written.
            return jsonObject.Length > 0 ? jsonObject : null;
        }

        /// <summary>
        /// Writes two entries per capability: a key built from the enum type and the alt-item type
        /// holding the full alt-item array, and a key built from the enum type with true holding
        /// the narrowed list. This section makes 16 put calls: seven capabilities with two entries
        /// each, plus one entry for each of the two scale definitions.
        /// </summary>
        public BrJsonObject ToJsonObjectPrint(BrJsonObject jsonObject) {

            jsonObject.put(JsonKey(typeof(BrPageOutputColor), typeof(BrSerioNameAltItem<BrPageOutputColor>), false), new BrSerioNameAltItem<BrPageOutputColor>().CreateJsonArray<BrPageOutputColor>(GetPageOutputColorListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrPageOutputColor), true), BrUtility.CreateJsonArray<BrPageOutputColor>(GetPageOutputColorList()));

            jsonObject.put(JsonKey(typeof(BrPageOutputQuality), typeof(BrSerioNameAltItem<BrPageOutputQuality>), false), new BrSerioNameAltItem<BrPageOutputQuality>().CreateJsonArray<BrPageOutputQuality>(GetPageOutputQualityListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrPageOutputQuality), true), BrUtility.CreateJsonArray<BrPageOutputQuality>(GetPageOutputQualityList()));

            jsonObject.put(JsonKey(typeof(BrDocumentInputBin), typeof(BrSerioNameAltItem<BrDocumentInputBin>), false), new BrSerioNameAltItem<BrDocumentInputBin>().CreateJsonArray<BrDocumentInputBin>(GetDocumentInputBinListWithAltItem()));
            // This class has no plain GetDocumentInputBinList, so the same WithoutName and
            // GetLocalList chain is written out inline. This calls the WithAltItem getter a second
            // time.
            jsonObject.put(JsonKey(typeof(BrDocumentInputBin), true), BrUtility.CreateJsonArray<BrDocumentInputBin>(GetLocalList<BrDocumentInputBin>(GetDocumentInputBinListWithAltItem().WithoutName(BrDocumentInputBin.Unknown))));

            // Passing null as the default makes a missing definition show up as a null JSON value
            // rather than a placeholder object.
            var pageScalingScale = GetPageScalingScale(null);
            // Scale entries use a string-based key, because the value is an interface object
            // serialized by its own toJsonObject rather than an enum array.
            jsonObject.put(JsonKey("PageScalingScale", typeof(IBrScaleCaps), false), pageScalingScale != null ? pageScalingScale.toJsonObject() : null);

            jsonObject.put(JsonKey(typeof(BrDocumentNup), typeof(BrSerioNameAltItem<BrDocumentNup>), false), new BrSerioNameAltItem<BrDocumentNup>().CreateJsonArray<BrDocumentNup>(GetDocumentNupListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrDocumentNup), true), BrUtility.CreateJsonArray<BrDocumentNup>(GetDocumentNupList()));

            jsonObject.put(JsonKey(typeof(BrPageOrientation), typeof(BrSerioNameAltItem<BrPageOrientation>), false), new BrSerioNameAltItem<BrPageOrientation>().CreateJsonArray<BrPageOrientation>(GetPageOrientationListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrPageOrientation), true), BrUtility.CreateJsonArray<BrPageOrientation>(GetPageOrientationList()));

            jsonObject.put(JsonKey(typeof(BrDocumentDuplex), typeof(BrSerioNameAltItem<BrDocumentDuplex>), false), new BrSerioNameAltItem<BrDocumentDuplex>().CreateJsonArray<BrDocumentDuplex>(GetDocumentDuplexListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrDocumentDuplex), true), BrUtility.CreateJsonArray<BrDocumentDuplex>(GetDocumentDuplexList()));

            jsonObject.put(JsonKey(typeof(BrDocumentCollate), typeof(BrSerioNameAltItem<BrDocumentCollate>), false),new BrSerioNameAltItem<BrDocumentCollate>().CreateJsonArray<BrDocumentCollate>(GetDocumentCollateListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrDocumentCollate), true), BrUtility.CreateJsonArray<BrDocumentCollate>(GetDocumentCollateList()));

            // Same null-default pattern as the page-scaling entry above.
            var documentCopiesAllPage = GetDocumentCopiesAllPage(null);
            jsonObject.put(JsonKey("DocumentCopiesAllPage", typeof(IBrScaleCaps), false), documentCopiesAllPage != null ? documentCopiesAllPage.toJsonObject() : null);

            return jsonObject.Length > 0 ? jsonObject : null;
        }

        public BrJsonObject ToJsonObjectScan(BrJsonObject jsonObject) {
            // This section makes 10 put calls for five capabilities. DocumentDuplex is also
            // written by ToJsonObjectPrint under the same keys and from the same getters, so when
            // toJsonObject runs both, the second write carries the same content.
            jsonObject.put(JsonKey(typeof(BrPageMediaSize), typeof(BrSerioNameAltItem<BrPageMediaSize>), false), new BrSerioNameAltItem<BrPageMediaSize>().CreateJsonArray<BrPageMediaSize>(GetPageMediaSizeListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrPageMediaSize), true), BrUtility.CreateJsonArray<BrPageMediaSize>(GetPageMediaSizeList()));

            jsonObject.put(JsonKey(typeof(BrDocumentLoader), typeof(BrSerioNameAltItem<BrDocumentLoader>), false), new BrSerioNameAltItem<BrDocumentLoader>().CreateJsonArray<BrDocumentLoader>(GetDocumentLoaderListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrDocumentLoader), true), BrUtility.CreateJsonArray<BrDocumentLoader>(GetDocumentLoaderList()));

            jsonObject.put(JsonKey(typeof(BrDensity), typeof(BrSerioNameAltItem<BrDensity>), false), new BrSerioNameAltItem<BrDensity>().CreateJsonArray<BrDensity>(GetDensityListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrDensity), true), BrUtility.CreateJsonArray<BrDensity>(GetDensityList()));

            jsonObject.put(JsonKey(typeof(BrContrast), typeof(BrSerioNameAltItem<BrContrast>), false), new BrSerioNameAltItem<BrContrast>().CreateJsonArray<BrContrast>(GetContrastListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrContrast), true), BrUtility.CreateJsonArray<BrContrast>(GetContrastList()));

            jsonObject.put(JsonKey(typeof(BrDocumentDuplex), typeof(BrSerioNameAltItem<BrDocumentDuplex>), false), new BrSerioNameAltItem<BrDocumentDuplex>().CreateJsonArray<BrDocumentDuplex>(GetDocumentDuplexListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrDocumentDuplex), true), BrUtility.CreateJsonArray<BrDocumentDuplex>(GetDocumentDuplexList()));

            // Like the other section writers, this can be called alone on a caller's object. It
            // returns that same object, or null when the object is still empty.
            return jsonObject.Length > 0 ? jsonObject : null;
        }

        /// <summary>
        /// This section makes 9 put calls on the outer object: two each for four capabilities, plus
        /// one nested object holding page resolutions. PageOutputColor is written again here with
        /// the same keys and getters as in ToJsonObjectPrint.
        /// </summary>
        public BrJsonObject ToJsonObjectImageSend(BrJsonObject jsonObject) {
            jsonObject.put(JsonKey(typeof(BrImageFileTransferProtocol), typeof(BrSerioNameAltItem<BrImageFileTransferProtocol>), false), new BrSerioNameAltItem<BrImageFileTransferProtocol>().CreateJsonArray<BrImageFileTransferProtocol>(GetImageFileTransferProtocolListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrImageFileTransferProtocol), true), BrUtility.CreateJsonArray<BrImageFileTransferProtocol>(GetImageFileTransferProtocolList()));

            // A separate object groups resolutions by output color, because
            // GetPageResolutionListWithAltItem needs a color to look up its nested feature.
            BrJsonObject jsonPageResolution = new BrJsonObject();
            // Unknown is skipped, so for N other color values the nested object receives 2N puts:
            // an alt-item array and a narrowed list for each color name.
            foreach (var guessPageOutputColor in BrTool.GetEnumValuesWithout<BrPageOutputColor>(BrPageOutputColor.Unknown)) {
                // The key is built from the color's ToString name rather than from a type, which
                // makes each color's entry distinct inside the nested object.
                jsonPageResolution.put(JsonKey(guessPageOutputColor.ToString(), typeof(BrSerioNameAltItem<BrPageOutputColor>), false), new BrSerioNameAltItem<BrPageOutputColor>().CreateJsonArray<BrPageResolution>(GetPageResolutionListWithAltItem(guessPageOutputColor)));
                jsonPageResolution.put(JsonKey(guessPageOutputColor.ToString(), true), BrUtility.CreateJsonArray<BrPageResolution>(GetPageResolutionList(guessPageOutputColor)));
            }
            // A typed null local makes the call bind to the JsonKey overload whose second
            // parameter is a Type, where a bare null literal could fit other overloads. The nested
            // object is stored under the BrPageResolution type key.
            Type noItemType = null;
            jsonObject.put(JsonKey(typeof(BrPageResolution), noItemType, false), jsonPageResolution);

            jsonObject.put(JsonKey(typeof(BrJpegQuality), typeof(BrSerioNameAltItem<BrJpegQuality>), false), new BrSerioNameAltItem<BrJpegQuality>().CreateJsonArray<BrJpegQuality>(GetJpegQualityListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrJpegQuality), true), BrUtility.CreateJsonArray<BrJpegQuality>(GetJpegQualityList()));

            jsonObject.put(JsonKey(typeof(BrPhoenixFileType), typeof(BrSerioNameAltItem<BrPhoenixFileType>), false), new BrSerioNameAltItem<BrPhoenixFileType>().CreateJsonArray<BrPhoenixFileType>(GetFileTypeListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrPhoenixFileType), true), BrUtility.CreateJsonArray<BrPhoenixFileType>(GetFileTypeList()));

            // Repeats the output-color entries, so an image-send-only object built by calling this
            // method alone still carries the colors that the page-resolution keys refer to.
            jsonObject.put(JsonKey(typeof(BrPageOutputColor), typeof(BrSerioNameAltItem<BrPageOutputColor>), false), new BrSerioNameAltItem<BrPageOutputColor>().CreateJsonArray<BrPageOutputColor>(GetPageOutputColorListWithAltItem()));
            jsonObject.put(JsonKey(typeof(BrPageOutputColor), true), BrUtility.CreateJsonArray<BrPageOutputColor>(GetPageOutputColorList()));

            return jsonObject.Length > 0 ? jsonObject : null;
        }

        #endregion
    }
}

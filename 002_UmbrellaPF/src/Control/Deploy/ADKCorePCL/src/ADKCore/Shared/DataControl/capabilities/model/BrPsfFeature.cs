/*
 * Models a PSF feature, a named element with a list of options, and finds features by a
 * BrPsfFeatureName. The enum is first mapped to its text through
 * BrEnumDictionaries.PsfFeatureNameTable. That text is then matched case-insensitively against
 * each feature's Name. BrSerioNameAltItemListCollection.ListOf reads the option list of the
 * feature found.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Newtonsoft.Json;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model {
    //--------------------------------------------------------------------------------
	public class BrPsfFeature : BrPsfName {
		//--------------------------------------------------------------------------------
		public List<BrPsfOption>    PsfOptionList   {get; set;}
        //--------------------------------------------------------------------------------
        public List<BrPsfOption>      GetPsfOptionList()  {
            return PsfOptionList;
        }
        //--------------------------------------------------------------------------------
        public static  List<BrPsfFeature> FindAll(List<BrPsfFeature> list, BrPsfFeatureName name) {
            if(list == null) {
                return null;
            }
            // The name enum must have an entry in this table; the list check above does not guard
            // this lookup.
            string sname = BrEnumDictionaries.PsfFeatureNameTable[name];
            return BrUtility.FindAll(list,  new BrStringNameChecker<BrPsfFeature>(sname));
        }
        //--------------------------------------------------------------------------------
        public static BrPsfFeature FindFirstOf(List<BrPsfFeature> list, BrPsfFeatureName name) {
            if(list == null) {
                return null;
            }
            List<BrPsfFeature> items = BrPsfFeature.FindAll(list, name);
            // A null list and a list without that feature both give null. Duplicate features
            // resolve to the first in list order.
            if(items == null || items.Count == 0) {
                return null;
            }
            return items[0];
        }
        //--------------------------------------------------------------------------------
	}// class
}// namespace

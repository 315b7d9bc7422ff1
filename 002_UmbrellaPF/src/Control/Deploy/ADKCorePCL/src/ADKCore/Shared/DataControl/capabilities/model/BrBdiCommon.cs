/*
 * Holds a list of PSF properties and lets callers read a property's value with a fallback or look
 * properties up by name. BrPsfProperty inherits its Name from BrPsfName. GetPsfValueInt and
 * GetPsfValueString return the caller's default when no PsfValue is attached; otherwise they pass
 * that default on to the value's own getter. FindAll and FindFirstOf match names through
 * BrStringNameChecker, so a search for "copies" also finds "Copies".
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Newtonsoft.Json;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model {
    //--------------------------------------------------------------------------------
	public class BrBdiCommon : BrXmlBase {
		//--------------------------------------------------------------------------------
		public List<BrPsfProperty> psfPropertyList {get;set;}
        //--------------------------------------------------------------------------------
		public List<BrPsfProperty> getPsfPropertyList() { return this.psfPropertyList; }
        //--------------------------------------------------------------------------------
	}// class

    //--------------------------------------------------------------------------------
	public class BrPsfProperty : BrPsfName {
		//--------------------------------------------------------------------------------
		public BrPsfValue	PsfValue {get; set;}
		//--------------------------------------------------------------------------------
		public int 		GetPsfValueInt(int defaultValue) {
            if (this.PsfValue == null) {
                return defaultValue;
            }
            return this.PsfValue.getInt(defaultValue);
		}

        //--------------------------------------------------------------------------------
		public string	GetPsfValueString(string defaultValue) {
            if (this.PsfValue == null) {
                return (defaultValue);
            }
            return this.PsfValue.GetString(defaultValue);
		}

        //--------------------------------------------------------------------------------
		internal static List<BrPsfProperty>  FindAll(List<BrPsfProperty> list, string name) {
			// The name is checked before the checker is built because BrStringNameChecker throws
			// ArgumentNullException on a null name; this check returns null instead.
			if((list == null) || (name == null)) {
				return null;
			}
			return BrUtility.FindAll(list,  new BrStringNameChecker<BrPsfProperty>(name));
		}
        //--------------------------------------------------------------------------------
        internal static BrPsfProperty FindFirstOf(List<BrPsfProperty> list, string name) {
            List<BrPsfProperty> items = BrPsfProperty.FindAll(list, name);
            // A null result and an empty match both give null, so callers cannot tell bad input
            // from an absent property. When several properties match, the first in list order
            // wins.
            if((items == null) || (items.Count == 0)) {
                return null;
            }
            return items[0];
        }
	} // class

}// namespace

/*
 * Describes copy capabilities as a scan list, a print list and a constraint string, and writes
 * them to JSON under type-derived keys, omitting nothing but returning null for an object with no
 * entries.
 */
using System.Xml.Serialization;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Newtonsoft.Json;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model {
    //--------------------------------------------------------------------------------
    public class BrBdiCopy : BrXmlBase, IBrSerioCopyCaps, IBrConstrainedCaps {
		//--------------------------------------------------------------------------------
		public BrPsfLists   BdiScan {get; set;} 
		
		public BrPsfLists   BdiPrint {get; set;}

        /// <summary>
        /// Kept as raw text. GetConstrained parses it on every call, turning null or empty into
        /// Unknown.
        /// </summary>
        public string       Constrained {get;set;}
        //--------------------------------------------------------------------------------
        public BrConstrained    GetConstrained() {
			return BrConstrainedExtend.NameValueOf(this.Constrained);
		}

        //--------------------------------------------------------------------------------
        public BrJsonObject toJsonObject() {
            BrJsonObject jsonObj = new BrJsonObject();
            // The null-conditional call passes null for a missing scan or print list instead of
            // throwing.
            jsonObj.put(JsonKey(typeof(IBrSerioScanCaps)), this.BdiScan?.ToJsonObjectScan(new BrJsonObject()));
            jsonObj.put(JsonKey(typeof(IBrSerioPrintCaps)), this.BdiPrint?.ToJsonObjectPrint(new BrJsonObject()));
            BrConstrained constrained =GetConstrained();
            // Unknown, which includes an absent constraint attribute, is written as null; any
            // other constraint is written as its enum text.
            jsonObj.put(JsonKey(typeof(BrConstrained)), (constrained == BrConstrained.Unknown) ? null:constrained.ToString());
            if(jsonObj.Length <= 0) { return null; }
            return jsonObj; 
        }
        //--------------------------------------------------------------------------------
	}// class
}// namespace

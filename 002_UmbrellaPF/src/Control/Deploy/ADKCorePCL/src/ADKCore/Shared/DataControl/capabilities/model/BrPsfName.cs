/*
 * Base for PSF elements that carry a name read from the XML attribute "name". GetNameString
 * exposes it through IStringName so BrStringNameChecker can match it. GetNameEnum converts it to a
 * typed enum via BrTool.ConvertStringToEnum, using the caller's value array, default and text
 * table.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Newtonsoft.Json;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model {
    //--------------------------------------------------------------------------------
	public class BrPsfName : BrXmlBase, IStringName, IBrCapsBase {
		//--------------------------------------------------------------------------------
		[XmlAttribute("name")]
		public string	Name {get; set;}
        //--------------------------------------------------------------------------------
        public string    GetNameString() {
            return Name;
        }
        //--------------------------------------------------------------------------------
        public TFuncType     GetNameEnum<TFuncType>(TFuncType[] enumValues, TFuncType defaultValue, Dictionary<TFuncType, string> conversionTable) where TFuncType : struct, IFormattable, IComparable {
            return BrTool.ConvertStringToEnum(enumValues,defaultValue, this.Name, conversionTable);
        }
        //--------------------------------------------------------------------------------
        public virtual BrJsonObject toJsonObject() {
            BrJsonObject jsonObj = new BrJsonObject();
            jsonObj.put(JsonKey("name"), Name);

            if(jsonObj.Length <= 0) { return null; }
            return jsonObj;
        }
        //--------------------------------------------------------------------------------
	}// class
}// namespace

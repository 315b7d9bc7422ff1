/*
 * A PSF option adds an alternate text, a constraint text and a resolution list to its name. The
 * alternate is converted to an enum the same way as the name, which lets ListOf pair the two as
 * one BrSerioNameAltItem. The constraint is parsed by BrConstrainedExtend. FindAll and FindFirstOf
 * search an option list by name, ignoring case.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;

using Newtonsoft.Json;
using System;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model {

    //--------------------------------------------------------------------------------
	public class BrPsfOption : BrPsfName {
		//--------------------------------------------------------------------------------
		public string       BdiAlternate    {get; set;}
        /// <summary>
        /// Raw text. GetConstrained maps null or empty to Unknown and passes anything else to the
        /// constrained table lookup, with Other as the default.
        /// </summary>
        public string       Constrained     {get; set;}

		public BrPsfLists   BdiResolution   {get; set;}
        //--------------------------------------------------------------------------------
		public BrConstrained    GetConstrained() {
			return BrConstrainedExtend.NameValueOf(this.Constrained);
		}
        //--------------------------------------------------------------------------------
        public BrPsfLists GetBdiResolution() {
            return this.BdiResolution;
        }
        
        //--------------------------------------------------------------------------------
		public TFuncType      GetBdiAlternateEnum<TFuncType>(TFuncType[] enumValues, TFuncType defaultValue, Dictionary<TFuncType, string> conversionTable) where TFuncType : struct, IFormattable, IComparable {
			// Uses the same conversion and arguments as GetNameEnum, applied to BdiAlternate, so a
			// name and alternate from one option can be compared as values of one enum.
			return BrTool.ConvertStringToEnum(enumValues, defaultValue, this.BdiAlternate, conversionTable);
		}
        //--------------------------------------------------------------------------------
		internal static List<BrPsfOption>  FindAll(List<BrPsfOption> list, string name) {
			if((list == null) || (name == null)) {
				return null;
			}
			return BrUtility.FindAll(list,  new BrStringNameChecker<BrPsfOption>(name));
		}
        //--------------------------------------------------------------------------------
        internal static BrPsfOption FindFirstOf(List<BrPsfOption> list, string name) {
            // Repeats the null checks FindAll makes. Null input and no match both resolve to null;
            // otherwise the first match in list order is returned.
            if(name == null || list == null) {
                return null;
            }
            List<BrPsfOption> items = BrPsfOption.FindAll(list, name);
            if(items == null || items.Count == 0) {
                return null;
            }
            return items[0];
        }
        //--------------------------------------------------------------------------------
    } // class
} // namespace

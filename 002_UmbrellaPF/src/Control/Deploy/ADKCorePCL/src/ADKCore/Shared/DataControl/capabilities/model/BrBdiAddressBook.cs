/*
 * Holds an address book's general and group book lists as settable properties on BrXmlBase types,
 * with get methods that return them unchanged. BrBdiAddressBook groups a BrBdiGeneralBooks and a
 * BrBdiGroupBooks, each wrapping one list. No type here builds or checks its contents, so every
 * level may be null until assigned.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;

using Newtonsoft.Json;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model {
    //--------------------------------------------------------------------------------
	public class BrBdiAddressBook : BrXmlBase {
		//--------------------------------------------------------------------------------
		public BrBdiGeneralBooks	bdiGeneralBooks	{get; set;}

		public BrBdiGroupBooks		bdiGroupBooks	{get; set;}
        //--------------------------------------------------------------------------------
		public BrBdiGeneralBooks	getBdiGeneralBooks() {
			// There is no null fallback, so callers must check each level, for example
			// getBdiGeneralBooks()?.GetBdiGeneralBookList(), before iterating.
			return this.bdiGeneralBooks;
		}
        //--------------------------------------------------------------------------------
		public BrBdiGroupBooks		getBdiGroupBooks() {
			// Getter names differ in their initial letter (GetBdiGeneralBookList versus
			// getBdiGroupBookList), so callers must match the exact spelling.
			return this.bdiGroupBooks;
		}
	} // class

    //--------------------------------------------------------------------------------
	public class BrBdiGeneralBooks : BrXmlBase {
		//--------------------------------------------------------------------------------
		public List<BrBdiGeneralBook> bdiGeneralBookList {get;set;}
        //--------------------------------------------------------------------------------
		public List<BrBdiGeneralBook> GetBdiGeneralBookList() { return this.bdiGeneralBookList; }
        //--------------------------------------------------------------------------------
	} //BrBdiGeneralBooks

    //--------------------------------------------------------------------------------
	public class BrBdiGroupBooks : BrXmlBase {
		//--------------------------------------------------------------------------------
		public List<BrBdiGroupBook> bdiGroupBookList {get; set;}
        //--------------------------------------------------------------------------------
		public List<BrBdiGroupBook> getBdiGroupBookList() { return this.bdiGroupBookList; }
        //--------------------------------------------------------------------------------
	} // class
}// namespace

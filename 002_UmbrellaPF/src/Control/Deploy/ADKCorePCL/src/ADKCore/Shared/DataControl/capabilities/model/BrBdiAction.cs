using System.Xml.Serialization;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Newtonsoft.Json;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model {
    //--------------------------------------------------------------------------------
	public class BrBdiAction : BrXmlBase {
		//--------------------------------------------------------------------------------
        // none item..
        //--------------------------------------------------------------------------------
	}// class
}// namespace

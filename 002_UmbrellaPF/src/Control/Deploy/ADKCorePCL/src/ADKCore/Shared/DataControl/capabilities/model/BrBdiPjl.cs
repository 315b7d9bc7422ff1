/*
 * Declares BrBdiPjl, a memberless BrXmlBase type that BrBdiGeneral uses for its PJL element.
 */
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model
{
    public class BrBdiPjl : BrXmlBase 
    {
    }
}

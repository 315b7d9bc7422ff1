/*
 * A PSF parameter definition that also serves as scale, phone-number and phone-name caps, with
 * static lookups by enum name.
 */
using System;
using System.Collections.Generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model
{
    public class BrPsfParameterDef : BrPsfName, IBrScaleCaps, IBrPhoneNumberCaps, IBrPhoneNameCaps
    {
        public static List<BrPsfParameterDef> FindAll(List<BrPsfParameterDef> list, BrPsfParameterDefName name)
        {
            if (list == null)
            {
                return null;
            }

            // The enum is turned into its string through PsfParameterDefNameTable, and an
            // unregistered value throws KeyNotFoundException. A null list returns null before this
            // lookup runs.
            String nameString = BrEnumDictionaries.PsfParameterDefNameTable[name];
            return BrUtility.FindAll(list, new BrStringNameChecker<BrPsfParameterDef>(nameString));
        }
        public static BrPsfParameterDef FindFirstOf(List<BrPsfParameterDef> list, BrPsfParameterDefName name)
        {
            // Returns the first match in list order, or null.
            List<BrPsfParameterDef> destList = FindAll(list, name);
            if ((destList == null) || (destList.Count == 0))
            {
                return null;
            }

            return destList[0];
        }
    }
}

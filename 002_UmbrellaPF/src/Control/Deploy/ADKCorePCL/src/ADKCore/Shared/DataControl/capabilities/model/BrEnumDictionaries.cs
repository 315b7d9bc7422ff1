/*
 * Holds shared, writable lookup tables from PSF enum values to their names. Both start empty, so a
 * lookup by enum needs a matching entry first.
 */
using System;
using System.Collections.Generic;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model
{
    public static class BrEnumDictionaries
    {
        public static Dictionary<BrPsfFeatureName, String> PsfFeatureNameTable = new Dictionary<BrPsfFeatureName, String>();
        public static Dictionary<BrPsfParameterDefName, String> PsfParameterDefNameTable = new Dictionary<BrPsfParameterDefName, String>();

    }
}

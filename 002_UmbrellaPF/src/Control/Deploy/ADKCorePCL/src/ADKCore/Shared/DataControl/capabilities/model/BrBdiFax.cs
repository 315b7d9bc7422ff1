/*
 * Models fax capabilities as a PSF property list and a constraint name. Typed getters read them
 * with fallbacks to defaults, and toJsonObject exports both together as JSON.
 */
using System.Collections.Generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model
{
    public class BrBdiFax : BrXmlBase, IBrFaxCaps, IBrConstrainedCaps, IBrCapsBase
    {
        public List<BrPsfProperty> PsfPropertyList { get; set; }

        public string Constrained { get; set; }

        /// <summary>
        /// Returns defaultValue when the list is null or has no "bdi:ReceivedFaxMaxCount" entry.
        /// Otherwise the entry converts its own value, again with defaultValue as the fallback.
        /// </summary>
        public int GetReceivedFaxMaxCount(int defaultValue)
        {
            if (PsfPropertyList == null)
            {
                return defaultValue;
            }

            BrPsfProperty item = BrPsfProperty.FindFirstOf(PsfPropertyList, "bdi:ReceivedFaxMaxCount");
            if (item == null)
            {
                return defaultValue;
            }

            return item.GetPsfValueInt(defaultValue);
        }

        public BrConstrained GetConstrained()
        {
            return BrConstrainedExtend.NameValueOf(Constrained);
        }
        public BrJsonObject toJsonObject()
        {
            BrJsonObject json = new BrJsonObject();

            // -1 is written when the count is missing or unreadable, and an Unknown constraint is
            // written as null.
            json.put(JsonKey("ReceivedFaxMaxCount"), GetReceivedFaxMaxCount(-1));

            var constrainedCaps = GetConstrained();
            json.put(JsonKey(typeof(BrConstrained)), (constrainedCaps == BrConstrained.Unknown) ? null : constrainedCaps.ToString());

            return json;
        }
    }
}

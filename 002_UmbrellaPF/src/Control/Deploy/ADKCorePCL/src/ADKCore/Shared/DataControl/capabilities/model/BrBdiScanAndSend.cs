/*
 * Models scan-and-send capabilities as two PSF lists, one for scan and one for image send, plus a
 * constraint name. Getters expose the lists through their caps interfaces, and toJsonObject
 * exports all three.
 */
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.generic;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.types;
using Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model;

namespace Umbrella.PF.Control.Deploy.ADKCorePCL.src.ADKCore.Shared.DataControl.capabilities.model
{
    public class BrBdiScanAndSend : BrXmlBase, IBrSerioScanAndSendCaps
    {
        public BrPsfLists BdiScan { get; set; }
        public BrPsfLists BdiImageSend { get; set; }

        public string Constrained { get; set; }

        public IBrSerioScanCaps GetScan()
        {
            return BdiScan;
        }

        public IBrSerioImageSendCaps GetImageSend()
        {
            return BdiImageSend;
        }

        public BrConstrained GetConstrained()
        {
            return BrConstrainedExtend.NameValueOf(Constrained);
        }
        public BrJsonObject toJsonObject()
        {
            BrJsonObject json = new BrJsonObject();

            var constrainedCaps = GetConstrained();
            json.put(JsonKey(typeof(BrConstrained)), (constrainedCaps == BrConstrained.Unknown) ? null : constrainedCaps.ToString());
            // The getters' interface results are cast back to BrPsfLists to reach the
            // scan-specific and send-specific JSON writers, each filling a fresh object. A missing
            // list is written as null, and unlike BrBdiSerio an empty result is still returned.
            json.put(JsonKey(typeof(IBrSerioScanCaps)), (GetScan() != null) ? ((BrPsfLists)GetScan()).ToJsonObjectScan(new BrJsonObject()) : null);
            json.put(JsonKey(typeof(IBrSerioImageSendCaps)), (GetImageSend() != null) ? ((BrPsfLists)GetImageSend()).ToJsonObjectImageSend(new BrJsonObject()) : null);

            return json;
        }
    }
}

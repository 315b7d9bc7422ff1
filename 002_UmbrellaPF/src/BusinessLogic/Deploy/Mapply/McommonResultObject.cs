/*
 * Holds the start and finish times and the result text of one run; both texts start empty, not
 * null.
 */
using System;

namespace Umbrella.PF.BusinessLogic.Deploy.Mapply
{
    public class McommonResultObject
    {
        public DateTime StartDateTime { get; set; }
        public DateTime FinishDateTime { get; set; }
        public string Result { get; set; } = "";
        public string ResultDetail { get; set; } = "";
    }
}

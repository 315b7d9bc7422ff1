/*
 * Holds the result, detail text and start and finish times recorded for one profile's run.
 */
using System;

namespace SettingCommand
{
    public class McommonResultObject
    {
        public string Result { get; set; } = "";
        public string ResultDetail { get; set; } = "";
        public DateTime StartDateTime { get; set; }
        public DateTime FinishDateTime { get; set; }
    }
}

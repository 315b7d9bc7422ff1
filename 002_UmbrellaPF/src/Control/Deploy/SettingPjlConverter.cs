using System;

namespace Umbrella.PF.Control.Deploy
{
    /// <summary>
    /// Converts settings to and from PJL jobs.
    /// </summary>
    public class SettingPjlConverter
    {
        /// <summary>Form feed: a device ends each PJL answer with it.</summary>
        private const byte PjlAnswerEnd = 0x0C;

        public SettingPjlConverter(ConvertOptions convertOptions)
        {
            this.ConvertOptions = convertOptions;
        }

        public ConvertOptions ConvertOptions { get; set; }

        /// <summary>
        /// Tells whether the bytes read back from a device hold a whole PJL answer (they end with
        /// a form feed); the request sent is not looked at.
        /// </summary>
        public Func<byte[], byte[], bool> ReadDataEndCheckFunc()
        {
            return (data, sent) => data != null && data.Length > 0 && data[data.Length - 1] == PjlAnswerEnd;
        }
    }
}

namespace Umbrella.Common.Log
{
    /// <summary>
    /// A log line with the time stamp it is ordered by when two log files are merged.
    /// </summary>
    public class DatedLine<TDate, TLine>
    {
        public DatedLine(TDate dt, TLine line)
        {
            this.dt = dt;
            this.line = line;
        }

        public TDate dt { get; }

        public TLine line { get; }
    }
}

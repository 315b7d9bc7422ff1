using CsvHelper.Configuration;

namespace Umbrella.Common.Util.ConsumableReplacement
{
    /// <summary>
    /// One row of the consumable replacement export: a device and its low and empty supplies.
    /// </summary>
    public class ConsumableReplacement
    {
        public string ModelName { get; set; }

        public string NodeName { get; set; }

        public string IpAddress { get; set; }

        public string SerialNumber { get; set; }

        public string Location { get; set; }

        public string Contact { get; set; }

        public string LowNearEnd { get; set; }

        public string Replace { get; set; }
    }

    /// <summary>
    /// Column order is the order of the Map calls below; moving a line moves its column in the
    /// export.
    /// </summary>
    public static class ConsumableReplacementMapper
    {
        public static ClassMap<ConsumableReplacement> CreateConsumableReplacementMapper()
        {
            var mapper = new DefaultClassMap<ConsumableReplacement>();
            // The pre-increment makes the indexes run 1 to 8 (Model Name 1, Replace 8); Name gives
            // each column's header text.
            var index = 0;
            mapper.Map(d => d.ModelName).Index(++index).Name("Model Name");
            mapper.Map(d => d.NodeName).Index(++index).Name("Node Name");
            mapper.Map(d => d.IpAddress).Index(++index).Name("IP Address");
            mapper.Map(d => d.SerialNumber).Index(++index).Name("Serial Number");
            mapper.Map(d => d.Location).Index(++index).Name("Location");
            mapper.Map(d => d.Contact).Index(++index).Name("Contact");
            mapper.Map(d => d.LowNearEnd).Index(++index).Name("Low/Near End");
            mapper.Map(d => d.Replace).Index(++index).Name("Replace");
            return mapper;
        }
    }
}

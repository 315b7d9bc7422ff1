using CsvHelper.Configuration;

namespace Umbrella.Common.Util.DetailsUsage
{
    /// <summary>
    /// The CSV columns of the usage details export, in the order of DetailsUsage's properties.
    /// </summary>
    public static class DetailsUsageMapper
    {
        public static ClassMap<DetailsUsage> CreateDetailsUsageMapper()
        {
            var mapper = new DefaultClassMap<DetailsUsage>();
            // Indexes run 1 to 10 in call order, so a column inserted here shifts every column
            // after it by one.
            var index = 0;
            mapper.Map(d => d.ModelName).Index(++index).Name("Model Name");
            mapper.Map(d => d.NodeName).Index(++index).Name("Node Name");
            mapper.Map(d => d.IpAddress).Index(++index).Name("IP Address");
            mapper.Map(d => d.MacAddress).Index(++index).Name("MAC Address");
            mapper.Map(d => d.SerialNumber).Index(++index).Name("Serial Number");
            mapper.Map(d => d.Location).Index(++index).Name("Location");
            mapper.Map(d => d.Contact).Index(++index).Name("Contact");
            // The range-count properties are written under the headers Total, Color and Monochrome
            // Page Count.
            mapper.Map(d => d.TotalPageRangeCount).Index(++index).Name("Total Page Count");
            mapper.Map(d => d.ColorPageRangeCount).Index(++index).Name("Color Page Count");
            mapper.Map(d => d.MonochromePageRangeCount).Index(++index).Name("Monochrome Page Count");
            return mapper;
        }
    }
}

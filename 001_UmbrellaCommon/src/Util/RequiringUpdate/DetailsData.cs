using CsvHelper.Configuration;

namespace Umbrella.Common.Util
{
    /// <summary>
    /// One row of the list of certificates that need updating (014's dashboard): a device and one
    /// of its certificates.
    /// </summary>
    public class DetailsData
    {
        public string Status { get; set; }

        public string ModelName { get; set; }

        public string NodeName { get; set; }

        public string IpAddress { get; set; }

        public string SerialNumber { get; set; }

        public string Type { get; set; }

        public string CommonName { get; set; }

        public string CurrentExpiryDate { get; set; }
    }

    public static class DetailsDataMapper
    {
        public static ClassMap<DetailsData> CreateDetailsDataMapper()
        {
            var mapper = new DefaultClassMap<DetailsData>();
            // Pre-increment makes the first column index 1, so these eight columns take indexes 1
            // to 8 and index 0 is mapped to no property. The order of the Map calls is the column
            // order; a line inserted here shifts every later index.
            var index = 0;
            mapper.Map(d => d.Status).Index(++index).Name("Status");
            mapper.Map(d => d.ModelName).Index(++index).Name("Model Name");
            mapper.Map(d => d.NodeName).Index(++index).Name("Node Name");
            mapper.Map(d => d.IpAddress).Index(++index).Name("IP Address");
            mapper.Map(d => d.SerialNumber).Index(++index).Name("Serial Number");
            mapper.Map(d => d.Type).Index(++index).Name("Type");
            mapper.Map(d => d.CommonName).Index(++index).Name("Common Name");
            mapper.Map(d => d.CurrentExpiryDate).Index(++index).Name("Current Expiry Date");
            return mapper;
        }
    }
}

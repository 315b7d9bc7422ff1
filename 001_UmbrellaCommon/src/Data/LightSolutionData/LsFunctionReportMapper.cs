/*
 * Builds a CsvHelper class map that lays out LsFunctionReport as six columns headed by the strings
 * in the header list, where the list's order alone sets each column's position.
 */
using System.Collections.Generic;
using CsvHelper.Configuration;

namespace Umbrella.Common.Data.LightSolutionData
{
    public class LsFunctionReportMapper
    {
        public static ClassMap<LsFunctionReport> CreateLsFunctionReportMapper()
        {
            var header = new List<string>
            {
                "Model Name",
                "Serial Number",
                "Ip",
                "Activate Solutions Support",
                "Solution",
                "Status",
            };

            var c = new DefaultClassMap<LsFunctionReport>();

            // Pre-incremented, so indexes start at 1: Model Name gets 1 and Status gets 6. A
            // header with no matching case takes no index.
            var headerPoint = 0;
            foreach (var head in header)
            {
                // Each case label must match its list entry exactly, since that text is both the
                // switch key and the column name.
                switch (head)
                {
                    case "Model Name":
                        c.Map(d => d.ModelName).Index(++headerPoint).Name(head);
                        break;
                    case "Serial Number":
                        c.Map(d => d.Serial).Index(++headerPoint).Name(head);
                        break;
                    case "Ip":
                        c.Map(d => d.Ip).Index(++headerPoint).Name(head);
                        break;
                    case "Activate Solutions Support":
                        c.Map(d => d.LsSupportString).Index(++headerPoint).Name(head);
                        break;
                    case "Solution":
                        c.Map(d => d.FunctionName).Index(++headerPoint).Name(head);
                        break;
                    case "Status":
                        c.Map(d => d.Status).Index(++headerPoint).Name(head);
                        break;
                }
            }

            return c;
        }
    }
}

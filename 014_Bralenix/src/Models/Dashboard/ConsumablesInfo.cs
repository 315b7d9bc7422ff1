/*
 * Builds the consumables status texts for a device and orders those records.
 * CreateOtherConsumablesText turns ColorList and OthersConsumablesList into OtherConsumablesText
 * and StatusText, using CreateTdStatusString for the color tags. CompareTo sorts on those fields,
 * so a record compared before its texts are built counts as having an empty StatusText.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralenix.Properties;
using Bralenix.ViewModels.ContentVMs;

namespace Bralenix.Models.Dashboard
{
    public class ConsumablesInfo : IComparable
    {
        /// <summary>
        /// An empty list gives an empty string, prefix included; types without a color add nothing.
        /// E.g. prefix "P" with [DrumCStatus, DrumStatus, DrumYStatus] gives "P (C)(Y)".
        /// </summary>
        public string CreateTdStatusString(string prefix, List<StatusType> typesList)
        {
            if (!typesList.Any())
            {
                return string.Empty;
            }

            var colorTexts = typesList.Select(
                x =>
                {
                    switch (x)
                    {
                        case StatusType.InkTonerCStatus:
                        case StatusType.DrumCStatus:
                            return "(C)";

                        case StatusType.InkTonerMStatus:
                        case StatusType.DrumMStatus:
                            return "(M)";

                        case StatusType.InkTonerYStatus:
                        case StatusType.DrumYStatus:
                            return "(Y)";

                        case StatusType.InkTonerBkStatus:
                        case StatusType.DrumBkStatus:
                            return "(BK)";

                        default:
                            return string.Empty;
                    }
                });
            return prefix + " " + string.Join(string.Empty, colorTexts);
        }

        public void CreateOtherConsumablesText(string prefix)
        {
            // Depends on StatusType order: DrumStatus to DrumYStatus count as drums and later
            // members as other consumables, so ink/toner entries in this list fall in neither
            // group.
            var drumTypes = OthersConsumablesList
                .Where(t => t.Item1 >= StatusType.DrumStatus && t.Item1 <= StatusType.DrumYStatus)
                .Select(t => t.Item1).ToList();

            var otherTypeDetectLimit = OthersConsumablesList.Where(t => t.Item1 > StatusType.DrumYStatus)
                .Select(t => t.Item2)
                .ToList();
            var limitList = string.Join(",", otherTypeDetectLimit);

            if (drumTypes.Any())
            {
                var drumStatus = CreateTdStatusString(Resources.OtherConsumables_Status_Drum, drumTypes);
                limitList = !string.IsNullOrEmpty(limitList)
                    ? drumStatus + ',' + limitList
                    : drumStatus ?? "";
            }

            // E.g. ColorList [InkTonerCStatus], prefix "T", others [(DrumMStatus, x), (BeltStatus,
            // "Belt")]: limitList becomes "<drum prefix> (M),Belt" and StatusText becomes "T
            // (C),<drum prefix> (M),Belt". OtherConsumablesText never holds the ink part.
            var inkConsumables = limitList;
            if (ColorList.Any())
            {
                var inkStatus = CreateTdStatusString(prefix, ColorList);
                inkConsumables = !string.IsNullOrEmpty(limitList)
                    ? inkStatus + ',' + limitList
                    : inkStatus ?? "";
            }

            OtherConsumablesText = limitList;
            StatusText = inkConsumables;
        }

        public List<StatusType> ColorList { get; set; } = new List<StatusType>();
        public List<(StatusType, string)> OthersConsumablesList { get; set; } = new List<(StatusType, string)>();

        public string OtherConsumablesText { get; set; } = string.Empty;
        public string StatusText { get; set; } = string.Empty;

        /// <summary>
        /// Null sorts after this record, and a record with an empty StatusText sorts after any
        /// non-null object.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return -1;
            }

            var otherConsumInfo = obj as ConsumablesInfo;

            if (string.IsNullOrEmpty(StatusText))
            {
                return 1;
            }

            if (otherConsumInfo == null)
            {
                return -1;
            }

            // true.CompareTo(false) is 1, so a record with ink/toner colors sorts before one
            // without.
            switch (otherConsumInfo.ColorList.Any().CompareTo(ColorList.Any()))
            {
                case 1:
                    return 1;

                case -1:
                    return -1;

                // When neither side has colors, an empty other text gives -1; otherwise the two
                // texts are compared ordinally.
                case 0:
                    // ColorListが空
                    if (!ColorList.Any())
                    {
                        // OtherConsumablesTextも空だった場合
                        if (string.IsNullOrEmpty(otherConsumInfo.OtherConsumablesText))
                        {
                            return -1;
                        }

                        // 文字列が空でない場合は文字列比較
                        return string.Compare(
                            OtherConsumablesText,
                            otherConsumInfo.OtherConsumablesText,
                            StringComparison.Ordinal);
                    }

                    // 変数のリストの先頭が小さければ1(リストの先頭を比較)
                    // 変数のリストの先頭が大きければ-1(リストの先頭を比較)
                    if (ColorList[0] == otherConsumInfo.ColorList[0])
                    {
                        return 0;
                    }

                    if (ColorList[0] >= otherConsumInfo.ColorList[0])
                    {
                        // The two ColorList values are compared as enum values. Equal first colors
                        // have already returned 0 above.
                        return 1;
                    }

                    break;
            }

            // Reached when this record's first color is lower in StatusType, so this record sorts
            // first.
            return -1;
        }
    }
}

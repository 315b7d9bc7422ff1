using System.Collections.Generic;
using System.Xml.Serialization;

namespace Bralenix.Views.Helper
{
    /// <summary>
    /// The main window's bounds and the device list's column widths, kept in Size.config between
    /// runs (WindowHelper saves and restores it with the XML serializer).
    /// </summary>
    public class SizeModel
    {
        public double WindowWidth { get; set; }
        public double WindowHeight { get; set; }
        public double WindowX { get; set; }
        public double WindowY { get; set; }
        public bool WindowMaximized { get; set; }
        public List<Column> GridColumns { get; set; } = new List<Column>();

        /// <summary>Whether the saved bounds were restored at this start.</summary>
        [XmlIgnore]
        public bool IsRecover { get; set; }
    }
}

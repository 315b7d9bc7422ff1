/*
 * Plain data holder pairing a column name with an integer width.
 */
namespace Bralenix.Views.Helper
{
    public class Column
    {
        public string Name { get; set; }
        public int Width { get; set; }
    }
}

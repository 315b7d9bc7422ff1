namespace SettingFileEditor.Models
{
    /// <summary>
    /// A value found in the setting tree (a dynamic keyword "#key#" or a setting's value) with
    /// its JSON path and schema type: a MapplyKeyItem read by its value.
    /// </summary>
    public class NodeValueInformation : MapplyKeyItem
    {
        public string NodeValue => MapplyKey;

        public NodeValueInformation(string nodeValue, string jsonPath, ChildProperty.PropertyType type)
            : base(nodeValue, jsonPath, type)
        {
        }
    }
}

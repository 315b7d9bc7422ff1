using System.Diagnostics.CodeAnalysis;

namespace SettingFileEditor.Models
{
    /// <summary>
    /// Mapply対象のキーを管理するクラス
    /// </summary>
    public class MapplyKeyItem
    {
        /// <summary>
        /// Mapplyキー名
        /// </summary>
        public string MapplyKey { get; }

        /// <summary>
        /// Mapply対象のキーのJsonパス
        /// </summary>
        public string JsonPath { get; }

        /// <summary>
        /// SchemaのPropertyタイプ
        /// </summary>
        public ChildProperty.PropertyType SchemaPropertyType { get; }

        /// <summary>
        /// 構築
        /// </summary>
        /// <param name="key">Mapplyキー</param>
        /// <param name="path">Jsonパス</param>
        /// <param name="type">Propertyタイプ</param>
        public MapplyKeyItem(string key, string path, ChildProperty.PropertyType type)
        {
            // Stored as given, with no null or format check; the object is immutable after
            // construction, so a wrong key, path or type must be corrected by creating a new item.
            MapplyKey = key;
            JsonPath = path;
            // The schema property type travels with the path so a mapped value can be handled by
            // its declared type.
            SchemaPropertyType = type;
        }
    }
}

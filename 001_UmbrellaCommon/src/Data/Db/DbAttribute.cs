using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Umbrella.Common.Data.Db
{
    /// <summary>
    /// Marks a property as a column of the entity's table ([Table] names the table) and gives its
    /// SQLite type. The data service builds its CREATE TABLE, ALTER TABLE ADD COLUMN, insert and
    /// update text from these attributes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbAttribute : Attribute
    {
        public enum DbAttributeType
        {
            DbTypeText,
            DbTypeInteger,
            DbTypeBool,
            DbTypeEnum,
            DbTypeReal,
            DbTypeIntegerPrimaryKey,
            DbTypeTextPrimaryKey,
            DbTypeIntegerPrimaryKeyAutoIncrement
        }

        public DbAttribute(DbAttributeType type)
        {
            Type = type;
        }

        public DbAttributeType Type { get; }

        /// <summary>The SQLite column definition of this type.</summary>
        public string SqlType
        {
            get
            {
                switch (Type)
                {
                    case DbAttributeType.DbTypeText: return "TEXT";
                    case DbAttributeType.DbTypeReal: return "REAL";
                    case DbAttributeType.DbTypeIntegerPrimaryKey: return "INTEGER PRIMARY KEY";
                    case DbAttributeType.DbTypeTextPrimaryKey: return "TEXT PRIMARY KEY";
                    case DbAttributeType.DbTypeIntegerPrimaryKeyAutoIncrement: return "INTEGER PRIMARY KEY AUTOINCREMENT";
                    default: return "INTEGER";
                }
            }
        }

        /// <summary>The [Table] name of T, or null when T has none.</summary>
        public static string GetTableName<T>()
        {
            return typeof(T).GetCustomAttribute<TableAttribute>()?.Name;
        }

        /// <summary>
        /// "( Col1 TYPE, Col2 TYPE)": each column piece starts with " name ". Two or more text key
        /// columns make one composite key: ", PRIMARY KEY (Col1, Col2)" at the end.
        /// </summary>
        public static string MakeTableItemFromAttribute(IEnumerable<PropertyInfo> properties)
        {
            var columns = Columns(properties).ToList();
            var keys = columns.Where(c => c.Attribute.Type == DbAttributeType.DbTypeTextPrimaryKey).Select(c => c.Property.Name).ToList();
            var composite = keys.Count > 1;
            return "(" + string.Join(",", columns.Select(c => " " + c.Property.Name + " " + (composite && keys.Contains(c.Property.Name) ? "TEXT" : c.Attribute.SqlType)))
                + (composite ? ", PRIMARY KEY (" + string.Join(", ", keys) + ")" : string.Empty) + ")";
        }

        /// <summary>The column names.</summary>
        public static List<string> MakeTableItemListFromAttribute(IEnumerable<PropertyInfo> properties)
        {
            return Columns(properties).Select(c => c.Property.Name).ToList();
        }

        /// <summary>
        /// With isFirst "(cols) values (vals);", a whole statement after "insert/replace into table";
        /// otherwise ",(vals)", one more row for a multi-row insert whose first part lost its ';'.
        /// </summary>
        public static string MakeInsertDataFromAttribute(IEnumerable<PropertyInfo> properties, object data, bool isFirst = true)
        {
            var columns = Columns(properties).ToList();
            var values = "(" + string.Join(",", columns.Select(c => ToSqlValue(c.Attribute, c.Property.GetValue(data, null)))) + ")";
            return isFirst
                ? "(" + string.Join(",", columns.Select(c => c.Property.Name)) + ") values " + values + ";"
                : "," + values;
        }

        /// <summary>"Col1 = val1, Col2 = val2" for an update's set list.</summary>
        public static string MakeInsertDataFromAttributeUpdate(IEnumerable<PropertyInfo> properties, object data)
        {
            return string.Join(", ", Columns(properties).Select(c => c.Property.Name + " = " + ToSqlValue(c.Attribute, c.Property.GetValue(data, null))));
        }

        private static IEnumerable<(PropertyInfo Property, DbAttribute Attribute)> Columns(IEnumerable<PropertyInfo> properties)
        {
            return properties.Select(p => (p, p.GetCustomAttribute<DbAttribute>())).Where(c => c.Item2 != null);
        }

        private static string ToSqlValue(DbAttribute attribute, object value)
        {
            if (value == null)
            {
                return "NULL";
            }

            switch (attribute.Type)
            {
                case DbAttributeType.DbTypeText:
                case DbAttributeType.DbTypeTextPrimaryKey:
                    return "'" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
                case DbAttributeType.DbTypeBool:
                    return (bool)value ? "1" : "0";
                case DbAttributeType.DbTypeEnum:
                    return Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}

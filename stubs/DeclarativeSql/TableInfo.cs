// Stand-in for DeclarativeSql's table mapping: the table name comes from [Table] and the columns
// are the readable public properties without [NotMapped].
using System;
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;

namespace DeclarativeSql
{
    internal sealed class TableInfo
    {
        private static readonly ConcurrentDictionary<Type, TableInfo> Cache = new ConcurrentDictionary<Type, TableInfo>();

        public string Name { get; }
        public string[] Columns { get; }

        private TableInfo(Type type)
        {
            Name = type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name;
            Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<NotMappedAttribute>() == null)
                .Select(p => p.Name)
                .ToArray();
        }

        public static TableInfo Of<T>() => Cache.GetOrAdd(typeof(T), t => new TableInfo(t));

        public string SelectSql => "select " + string.Join(", ", Columns) + " from " + Name;

        /// <summary>
        /// Inserts every column, even [AutoIncrement] ones, which the package leaves out of
        /// inserts.
        /// </summary>
        public string InsertSql => "insert into " + Name + " (" + string.Join(", ", Columns) + ") values ("
            + string.Join(", ", Columns.Select(c => "@" + c)) + ")";

        public string UpdateSql => "update " + Name + " set " + string.Join(", ", Columns.Select(c => c + " = @" + c));
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;

namespace AddressSpaceStorage.DAL
{
    /// <summary>
    /// The PostgreSQL forms of the generated statements: the values go as parameters named after
    /// the properties, so no literal (0x binary, 1/0 boolean, date text) reaches the server.
    /// Booleans are stored as smallint there, as the scripts make them.
    /// </summary>
    public partial class SqlQueryHelper
    {
        private static readonly Dictionary<Type, DbType> ParameterTypes = new Dictionary<Type, DbType>
        {
            { typeof(int), DbType.Int32 }, { typeof(long), DbType.Int64 }, { typeof(short), DbType.Int16 }, { typeof(double), DbType.Double },
            { typeof(DateTime), DbType.DateTime }, { typeof(string), DbType.String }, { typeof(byte[]), DbType.Binary }
        };

        /// <summary>
        /// Adds one value; a bool goes as 1/0, an enum as its int and a uint (which the server
        /// lacks) as a long. A null object value goes as
        /// a null string.
        /// </summary>
        internal static void AddParameter(DynamicParameters parameters, string name, Type type, object value)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(object))
                type = value?.GetType() ?? typeof(string);
            if (type == typeof(bool))
            {
                type = typeof(short);
                value = value == null ? (object)null : (short)(Convert.ToBoolean(value) ? 1 : 0);
            }
            else if (type.IsEnum)
            {
                type = typeof(int);
                value = value == null ? (object)null : Convert.ToInt32(value);
            }
            else if (type == typeof(uint))
            {
                type = typeof(long);
                value = value == null ? (object)null : Convert.ToInt64(value);
            }
            DbType dbType;
            parameters.Add(name, value, ParameterTypes.TryGetValue(type, out dbType) ? dbType : (DbType?)null);
        }

        internal DynamicParameters GetParameters<T>(T obj)
        {
            var parameters = new DynamicParameters();
            foreach (var prop in typeof(T).GetProperties())
                AddParameter(parameters, prop.Name, prop.PropertyType, prop.GetValue(obj, null));
            return parameters;
        }

        /// <summary>
        /// The column a property names, without a table alias (TblEvents names P.IDOBJECT).
        /// </summary>
        private string BareColumnName(System.Reflection.PropertyInfo prop)
        {
            var name = GetMyColumnAttribute(prop).Name ?? prop.Name;
            return name.Substring(name.LastIndexOf('.') + 1);
        }

        internal string GetInsertQueryWithParameters<T>()
        {
            var props = typeof(T).GetProperties();
            return string.Format("insert into {0} ({1}) values ({2})", GetTableAttribute<T>().TableName,
                string.Join(",", props.Select(BareColumnName)), string.Join(",", props.Select(p => "@" + p.Name)));
        }

        /// <summary>
        /// The insert that updates the row with the same primary key instead.
        /// </summary>
        internal string GetUpsertQueryWithParameters<T>()
        {
            var props = typeof(T).GetProperties();
            return string.Format("{0} on conflict ({1}) do update set {2}", GetInsertQueryWithParameters<T>(),
                string.Join(",", props.Where(p => GetMyColumnAttribute(p).IsPKey).Select(BareColumnName)),
                string.Join(",", props.Where(p => !GetMyColumnAttribute(p).IsPKey).Select(p => BareColumnName(p) + " = excluded." + BareColumnName(p))));
        }

        /// <summary>
        /// updates: column names with their values; they go as parameters @p0, @p1, ..., typed as
        /// the property of the column, so that a null fits the column.
        /// </summary>
        internal string GetUpdateQueryWithParameters<T>(Dictionary<string, object> updates, string restrictions, DynamicParameters parameters)
        {
            var props = typeof(T).GetProperties();
            var sets = updates.Select((u, i) =>
            {
                var prop = props.FirstOrDefault(p => string.Equals(BareColumnName(p), u.Key, StringComparison.OrdinalIgnoreCase));
                AddParameter(parameters, "p" + i, prop?.PropertyType ?? u.Value?.GetType() ?? typeof(object), u.Value);
                return u.Key + " = @p" + i;
            }).ToList();
            return string.Format("update {0} set {1} where {2}", GetTableAttribute<T>().TableName, string.Join(",", sets), restrictions);
        }
    }
}

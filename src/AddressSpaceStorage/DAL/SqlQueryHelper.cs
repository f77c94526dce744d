/*
 * Generates SQL text from reflected public properties: each property maps to a column through its
 * MyColumnAttribute, with the property name as fallback, and the type's MyTableAttribute supplies
 * the table name. Values are rendered as literals by PutValueToString and PutValueToStringQuery.
 * Byte arrays become 0x hex for most providers and quoted hex text cast to nvarchar for SqlCe.
 * Insert and update command templates with @PropertyName placeholders, along with column and table
 * attribute lookups, are cached in static dictionaries under locks, so all instances share them
 * whatever their provider.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace AddressSpaceStorage.DAL
{
    public partial class SqlQueryHelper
    {
        /// <summary>
        /// The static caches below are shared by every instance, and each is locked on itself while
        /// it is read or filled.
        /// </summary>
        private static Dictionary<Type, string> _insertQueryForCommandCache = new Dictionary<Type, string>();

        private static readonly Dictionary<Type, string> _updateQueryForCommandCache = new Dictionary<Type, string>();

        private static readonly Dictionary<PropertyInfo, MyColumnAttribute> _columnsAttributeCache =
            new Dictionary<PropertyInfo, MyColumnAttribute>();

        private static readonly Dictionary<Type, MyTableAttribute> _tablesAttributeCache =
            new Dictionary<Type, MyTableAttribute>();

        private readonly EProvider _provider;
        private const string SqlNullValue = "NULL";
        /// <summary>
        /// Upper-case hex digits indexed by nibble value.
        /// </summary>
        private readonly char[] chars = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

        public SqlQueryHelper(EProvider provider)
        {
            _provider = provider;
        }

        /// <summary>
        /// Values come from the runtime type's properties, the table from T. Example: properties Id
        /// = 3 and Name = "O'Neil", mapped to columns ID and NAME, with no replaces give insert
        /// into the table (ID,NAME) values (3,'O''Neil').
        /// </summary>
        public string GetInsertDirectQuery<T>(T obj, Dictionary<string, string> replaces = null)
        {
            var names = "";
            var values = "";
            foreach (var prop in obj.GetType().GetProperties())
            {
                // Names and values are built in one pass, so their positions stay aligned whatever
                // order GetProperties returns.
                if (names != "")
                {
                    names += ",";
                    values += ",";
                }

                // GetMyColumnAttribute throws when a property has no attribute, so the fallback to
                // the property name only covers an attribute without a Name.
                names += (GetMyColumnAttribute(prop)?.Name ?? prop.Name);
                string replace = null;
                // The first entry whose key equals the property name wins, and its text is
                // inserted verbatim and unquoted.
                if (replaces != null)
                    foreach (KeyValuePair<string, string> pair in replaces)
                    {
                        if (pair.Key == prop.Name)
                        {
                            replace = pair.Value;
                            break;
                        }
                    }
                if (replace == null)
                    values += PutPropValueToString(prop, obj);
                else
                    values += replace;
            }

            var tableAttribute = GetTableAttribute<T>();

            // The table check comes only after every property value has been read.
            if (tableAttribute == null)
                throw new AssException("Ошибка загрузки аттрибутов таблицы " + typeof(T));

            return string.Format("insert into {0} ({1}) values ({2}) ", tableAttribute.TableName, names, values);
        }

        internal string GetInsertQueryForCommand<T>()
        {
            // Cached per type after the first build; columns come from attributes, but
            // placeholders are @ plus the property name, so command parameters must be named after
            // properties.
            var forType = typeof (T);

            lock (_insertQueryForCommandCache)
            {
                if (_insertQueryForCommandCache.ContainsKey(forType))
                {
                    return _insertQueryForCommandCache[forType];
                }

                var names = "";
                var values = "";
                foreach (var prop in forType.GetProperties())
                {
                    if (names != "")
                    {
                        names += ",";
                        values += ",";
                    }

                    names += (GetMyColumnAttribute(prop)?.Name ?? prop.Name);
                    values += "@" + prop.Name;
                }
                var tableAttribute = GetTableAttribute<T>();

                if (tableAttribute == null)
                    throw new AssException("Ошибка загрузки аттрибутов таблицы " + typeof(T));

                string result = string.Format("insert into {0} ({1}) values ({2}) ", tableAttribute.TableName, names, values);
                _insertQueryForCommandCache[forType] = result;

                return result;
            }
        }

        private String GetColumnAs(PropertyInfo p)
        {
            // Aliasing each column to its property name lets query results map back by property; a
            // column without a Name is selected by property name alone.
            String columnName = GetMyColumnAttribute(p).Name;
            if (columnName == null)
            {
                return string.Format("{0}", p.Name);
            }
            return string.Format("{0} as {1}", columnName, p.Name);
        }

        public string GetColumns<T>()
        {
            var propertyInfos = typeof (T).GetProperties();
            var query = new StringBuilder("");
            foreach (var prop in propertyInfos)
            {
                if (query.Length > 0)
                {
                    query.Append(",");
                }
                query.AppendFormat(GetColumnAs(prop));
            }
            return query.ToString();
        }

        /// <summary>
        /// Example: bytes 0x1F and 0xA0 give "0x1FA0"; each byte fills the two slots after the 0x
        /// prefix, high nibble first, and an empty array gives just "0x".
        /// </summary>
        string PutArrayAsVarbinary(byte[] array)
        {
            if (array.Length == 0)
            {
                return "0x";
            }
            char[] ca = new char[(array.Length * 2) + 2];
            ca[0] = '0';
            ca[1] = 'x';
            for (int i = 0; i < array.Length; i++)
            {
                ca[(i + 1) * 2] = chars[array[i] / 16];
                ca[((i + 1) * 2) + 1] = chars[array[i] % 16];
            }
            return new string(ca);
        }

        /// <summary>
        /// Hex digit of the low four bits.
        /// </summary>
        private char LoPart(byte p)
        {
            return chars[p % 16];
        }

        /// <summary>
        /// Hex digit of the high four bits.
        /// </summary>
        private char HiPart(byte p)
        {
            return chars[p / 16];
        }

        string PutArrayAsVarchar(byte[] array)
        {
            // SqlCe path: at most 4000 bytes, written as up to 8000 hex characters without a 0x
            // prefix; PutValueToStringQuery then quotes the text and casts it to nvarchar.
            if (array.Length > 4000)
            {
                throw new AssException("Ошибка сохранения.Размер бинарных данных превышает 4000 байт!");
            }
            var res = new StringBuilder("", 8000);
            foreach (byte b in array)
            {
                res.Append(b.ToString("X2"));
            }
            return res.ToString();
        }
        string PutDatetime(DateTime t, bool asString = false)
        {
            // Millisecond precision with dashed dates, unlike the seconds-only SqlTime format;
            // quotes are left off when asString is true.
            var s = t.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            return String.Format(asString ? "{0}" : "'{0}'", s);
        }

        string PutValueToStringQuery(Type type, object value)
        {
            // Strings are escaped by PutValueToString and quoted here. For an enum property, the
            // declared enum type is not typeof(Enum), so the base returns the enum's name. The
            // branch below then replaces it with the integer, which unboxes only for int-backed
            // enums.
            var s = PutValueToString(type, value, false);
            if (value is String)
            {
                return string.Format("'{0}'", s);
            }
            if (value is byte[])
            {
                if (_provider != EProvider.SqlCe)
                    return string.Format("{0}", s);
                else
                    return string.Format("CAST('{0}' AS nvarchar)", s);
            }
            if (value is Enum)
            {
                return ((int) value).ToString();
            }
            return s;
        }

        /// <summary>
        /// NaN and infinities have no SQL literal, so these checks make the conversions below throw
        /// for them.
        /// </summary>
        private static bool CanSave(double d)
        {
            return !double.IsNaN(d) && !double.IsInfinity(d);
        }

        private static bool CanSave(float d)
        {
            return !float.IsNaN(d) && !float.IsInfinity(d);
        }

        public string PutValueToString(Type type, object value, bool asString)
        {
            if (value == null)
                return SqlNullValue;
            // A declared type of object is resolved to the value's runtime type before matching;
            // nullable declared types work because a non-null value is boxed as its underlying
            // type.
            if (type == typeof (object))
            {
                type = value.GetType();
            }
            if (type == typeof (string))
            {
                // Only doubles single quotes and leaves the surrounding quotes to the caller, so
                // "it's" becomes it''s.
                return String.Format("{0}", value).Replace("'", "''");
            }

            if (type == typeof (int))
            {
                return ((int) value).ToString(CultureInfo.InvariantCulture);
            }
            if ((type == typeof (double)) || (type == typeof (double?)))
            {
                var d = (double) value;
                if (!CanSave(d))
                    throw new AssException(String.Format("Значение {0} типа double не может быть сохранено", d.ToString()));
                // Invariant culture keeps a dot as the decimal separator, giving 2.5 rather than
                // 2,5.
                return d.ToString(CultureInfo.InvariantCulture);
            }
            if ((type == typeof (float)) || (type == typeof (float?)))
            {
                var d = (float) value;
                if (!CanSave(d))
                    throw new AssException(String.Format("Значение {0} типа float не может быть сохранено", d.ToString()));
                return d.ToString(CultureInfo.InvariantCulture);
            }

            if ((type == typeof (DateTime)) || (type == typeof (DateTime?)))
            {
                return PutDatetime((DateTime) value, asString);
            }
            if (type == typeof (byte[]))
            {
                if (_provider != EProvider.SqlCe)
                    return PutArrayAsVarbinary((byte[]) value);
                else
                    return PutArrayAsVarchar((byte[]) value);
            }

            if ((type == typeof (bool)) || (type == typeof (bool?)))
            {
                // Booleans are written as bit literals 1 and 0.
                return (bool) value ? "1" : "0";
            }
            if ((type == typeof(Guid)) || (type == typeof(Guid?)))
            {
                // Guids are quoted here already, unlike strings.
                return String.Format("'{0}'", value);
            }

            // Matches only a declared type of exactly Enum; concrete enum types fall through to
            // ToString.
            if (type == typeof (Enum))
            {
                return String.Format("{0}", ((int) value).ToString());
            }
            // Other types, for example decimal, use their default ToString, which follows the
            // current culture.
            return value.ToString();
        }

        string PutPropValueToString(PropertyInfo p, object obj)
        {
            var v = p.GetValue(obj, null);
            if (v == null)
            {
                return SqlNullValue;
            }
            return PutValueToStringQuery(p.PropertyType, v);
        }

        public string GetUpdateQuery<T>(Dictionary<string, object> updates, string restrictions)
        {
            // Keys are used verbatim as column names, and each value is formatted by its runtime
            // type; a null value writes NULL. The restrictions text always follows where.
            var setStr = new StringBuilder();
            foreach (KeyValuePair<string, object> update in updates)
            {
                if (setStr.Length != 0) setStr.Append(',');
                setStr.Append(update.Key);
                setStr.Append(" = ");
                setStr.Append(update.Value == null ? " NULL" : PutValueToStringQuery(update.Value.GetType(), update.Value));
            }
            return string.Format("update {0} set {1} where {2}", GetTableAttribute<T>().TableName, setStr, restrictions);
        }

        public string GetUpdateQuery<T>(T obj)
        {
            string setStr = "";
            string restrictions = "";
            // Primary-key properties form the WHERE part, joined by AND, and all others form the
            // SET list. Example: key Id = 5 and Value = 2.5, mapped to ID and VALUE, give UPDATE
            // table SET VALUE = 2.5 WHERE ID = 5.
            foreach (var prop in obj.GetType().GetProperties())
            {
                MyColumnAttribute myColumnAttribute = GetMyColumnAttribute(prop); 
                string columnName = myColumnAttribute.Name ?? prop.Name;
                if (myColumnAttribute.IsPKey)
                { 
                    if (restrictions != "") restrictions += " AND ";
                    restrictions += string.Format("{0} = {1}", columnName, PutPropValueToString(prop, obj));
                }
                else
                {
                    if (setStr != "") setStr += ",";
                    setStr += string.Format("{0} = {1}", columnName, PutPropValueToString(prop, obj));
                }
            }
            var tableAttribute = GetTableAttribute<T>();

            if (tableAttribute == null)
                throw new AssException("Ошибка загрузки аттрибутов таблицы " + typeof(T));

            return string.Format("UPDATE {0} SET {1} WHERE {2}", tableAttribute.TableName, setStr, restrictions);
        }

        public string GetUpdateQueryForCommand<T>()
        {
            var forType = typeof (T);
            // Same key and SET split as the literal overload, but with @PropertyName placeholders,
            // cached per type.
            lock (_updateQueryForCommandCache)
            {
                if (_updateQueryForCommandCache.ContainsKey(forType))
                {
                    return _updateQueryForCommandCache[forType];
                }

                string setStr = "";
                string restrictions = "";
                foreach (var prop in forType.GetProperties())
                {
                    MyColumnAttribute myColumnAttribute = GetMyColumnAttribute(prop);
                    string columnName = myColumnAttribute.Name ?? prop.Name;
                    if (myColumnAttribute.IsPKey)
                    {
                        if (restrictions != "") restrictions += " AND ";
                        restrictions += string.Format("{0} = @{1}", columnName, prop.Name);
                    }
                    else
                    {
                        if (setStr != "") setStr += ",";
                        setStr += string.Format("{0} = @{1}", columnName, prop.Name);
                    }
                }

                var tableAttribute = GetTableAttribute<T>();

                if (tableAttribute == null)
                    throw new AssException("Ошибка загрузки аттрибутов таблицы " + typeof(T));

                string result = string.Format("UPDATE {0} SET {1} WHERE {2}", tableAttribute.TableName, setStr, restrictions);
                _updateQueryForCommandCache[forType] = result;
                return result;
            }
        }

        public MyColumnAttribute GetMyColumnAttribute(PropertyInfo p)
        {
            // Found attributes are cached per PropertyInfo; a missing one throws and is not
            // cached, so the lookup repeats on each call.
            lock (_columnsAttributeCache)
            {
                MyColumnAttribute res;
                if (_columnsAttributeCache.TryGetValue(p, out res))
                {
                    return res;
                }
                var attribute = p.GetMyColumnAttribute();

                if (attribute == null)
                {
                    throw new Exception(String.Format("Не могу найти аттрибуты для свойства {0}", p.Name));
                }
                
                _columnsAttributeCache.Add(p,attribute);

                return attribute;
            }
        }

        public MyColumnAttribute GetMyColumnAttribute<T>(string propertyName)
        {
            // Looks up a public property of T by exact name; an unknown name throws AssException.
            PropertyInfo prop = typeof(T).GetProperty(propertyName);
            if (prop == null)
                throw new AssException($"В типе {typeof(T)} нет свойства {propertyName}");
            return GetMyColumnAttribute(prop);
        }

        public MyTableAttribute GetTableAttribute<T>()
        {
            Type forType = typeof (T);

            lock (_tablesAttributeCache)
            {
                MyTableAttribute res;
                if (_tablesAttributeCache.TryGetValue(forType, out res))
                {
                    return res;
                }
                // Whatever AttributeExtensions returns, null included, is cached, so a type
                // without a table attribute keeps returning null and callers check for it.
                var attribute =AttributeExtensions.GetTableAttribute<T>();

                _tablesAttributeCache.Add(forType, attribute);

                return attribute;
            }
        }

    }
}

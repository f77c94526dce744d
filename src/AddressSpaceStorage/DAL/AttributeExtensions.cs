/*
 * Looks up custom attributes by reflection: a generic helper finds the first matching attribute,
 * including inherited ones, and passes it to a selector, while two shortcuts return a type's table
 * attribute or a property's column attribute.
 */
using System;
using System.Linq;
using System.Reflection;

namespace AddressSpaceStorage.DAL
{
    public static class AttributeExtensions
    {
        public static TValue GetAttributeValue<TAttribute, TValue>(this ICustomAttributeProvider p, Func<TAttribute, TValue> valueSelector)
            where TAttribute : System.Attribute
        {
            var att = p.GetCustomAttributes(typeof(TAttribute), true).FirstOrDefault() as TAttribute;
            if (att != null)
            {
                return valueSelector(att);
            }
            // Without a match the shortcuts get null.
            return default(TValue);
        }

        public static MyTableAttribute GetTableAttribute<T>()        
        {
            return GetAttributeValue(typeof(T), (MyTableAttribute t) =>
                t);
        }

        public static MyColumnAttribute GetMyColumnAttribute(this PropertyInfo p)
        {
            return GetAttributeValue(p, (MyColumnAttribute c)=>c);
        }
    }
}

using System;
using System.Linq.Expressions;
using System.Reflection;

namespace VELRENIA.Utils
{
    /// <summary>
    /// Names taken from expressions, so a property is named without a string.
    /// </summary>
    public static class Reflect
    {
        /// <summary>The property an expression such as () => Name reads.</summary>
        public static PropertyInfo GetProperty<T>(Expression<Func<T>> expression)
        {
            var member = expression.Body as MemberExpression;
            var property = member == null ? null : member.Member as PropertyInfo;
            if (property == null)
                throw new ArgumentException("The expression does not read a property", "expression");
            return property;
        }
    }
}

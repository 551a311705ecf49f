using System;
using System.Linq.Expressions;

namespace SimHub.Plugins
{
    /// <summary>
    /// Names of T's members taken from expressions (i => i.Property), so renaming a property renames
    /// what is raised.
    /// </summary>
    internal static class ReflectionHelper<T>
    {
        public static string GetPropertyName<TValue>(Expression<Func<T, TValue>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}

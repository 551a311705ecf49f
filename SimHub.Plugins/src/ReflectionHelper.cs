/*
 * Reflection helpers that treat fields and properties alike, reading a member's declared type or
 * its value on a given instance. They also sort types into basic or not by a fixed set of rules,
 * storing each answer in a static dictionary. Members that are neither field nor property get
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace SimHub.Plugins
{
    internal static class ReflectionHelper
    {

        public static Type GetMemberType(this MemberInfo member)
        {
            if (member is FieldInfo f)
            {
                return f.FieldType;
            }
            else if (member is PropertyInfo p)
            {
                return p.PropertyType;
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// For a static member instance may be null; for an instance member it must be an object of
        /// the declaring type, or reflection throws.
        /// </summary>
        public static object GetMemberValue(this MemberInfo member, object instance)
        {
            if (member is FieldInfo f)
            {
                return f.GetValue(instance);
            }
            else if (member is PropertyInfo p)
            {
                return p.GetValue(instance);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// This will return whether a type is considered a basic type
        /// Where the properties on this can be directly enumertated and sent off to SimHub
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        static Dictionary<Type, bool> isBasicTypeCache = new Dictionary<Type, bool>();
        /// <summary>
        /// Examples: int, string, DateTime? and any enum give true; int[], List&lt;int&gt; or a
        /// class give false.
        /// </summary>
        public static bool IsBasicType(Type t)
        {
            // Each type is classified once, and later calls return the stored answer.
            if (isBasicTypeCache.TryGetValue(t, out var val))
            {
                return val;
            }
            // IsPrimitive covers bool, char, the integer types, float and double; string, decimal
            // and DateTime are not primitives, so they need explicit checks.
            if (t.IsPrimitive
                || t.Equals(typeof(string))
                || t.Equals(typeof(float))
                || t.Equals(typeof(decimal))
                || t.Equals(typeof(double))
                || t.Equals(typeof(DateTime)))
            {
                val = true;
            }
            else if (t.Equals(typeof(DateTime?)))
            {
                val = true;
            }
            else if (t.Equals(typeof(DateTimeOffset)))
            {
                val = true;
            }
            else if (t.Equals(typeof(DateTimeOffset?)))
            {
                val = true;
            }
            else if (t.Equals(typeof(TimeSpan)))
            {
                val = true;
            }
            else if (t.Equals(typeof(TimeSpan?)))
            {
                val = true;
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                val = true;
            }
            else if (t.IsEnum)
            {
                val = true;
            }
            else if (t.IsArray)
            {
                val = false;
            }
            else
            {
                val = false;
            }

            isBasicTypeCache[t] = val;
            return val;
        }
    }
}

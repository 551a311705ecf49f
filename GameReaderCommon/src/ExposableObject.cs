/*
 * Builds named entries that pair a display name with an accessor reading a value from a source
 * object. EnumerateEnum expands one enum-valued accessor into a boolean entry per enum member.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameReaderCommon
{
    public class ExposableObject
    {
        public ExposableObject(string name, Func<object, object> value)
        {
            this.Name = name;
            this.ValueAccessor = value;
        }

        public string Name { get; }
        public Func<object, object> ValueAccessor { get; }

        /// <summary>
        /// Lazy iterator: nothing runs until it is enumerated, and every read of an entry calls
        /// valueProvider again. For a member Foo and name "X", the entry is named "X.IsFoo"; it
        /// reads false when the provider returns null.
        /// </summary>
        public static IEnumerable<ExposableObject> EnumerateEnum<T>(string name, Func<object, object> valueProvider) where T : Enum
        {
            var IsFlag = typeof(T).GetCustomAttribute<FlagsAttribute>() != null;
            foreach (var enumvalue in Enum.GetValues(typeof(T)))
            {
                var finalvalue = new Func<object, object>((source) =>
                {
                    var raw = valueProvider(source);
                    if (raw != null)
                    {
                        var value = (T)raw;
                        if (IsFlag)
                        {
                            // In a [Flags] enum, a zero-valued member reads true for any value,
                            // because HasFlag with zero is always true.
                            return value.HasFlag((T)enumvalue);
                        }
                        else
                        {
                            return value.Equals((T)enumvalue);
                        }
                    }
                    return false;
                });
                yield return new ExposableObject(name + ".Is" + enumvalue.ToString(), finalvalue);
            }
        }
    }
}

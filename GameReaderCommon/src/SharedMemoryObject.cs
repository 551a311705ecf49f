/*
 * Pairs a display name with an accessor that pulls a value out of a source object. It can also
 * expand an enum-valued accessor into one boolean accessor per enum member. Each generated
 * accessor calls the given provider itself, so values are read when the accessor runs, not when it
 * is built.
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
            Name = name;
            ValueAccessor = value;
        }

        public string Name { get; }
        public Func<object, object> ValueAccessor { get; }

        /// <summary>
        /// Yields one boolean accessor for each enum member, named name + ".Is" + member.
        /// </summary>
        public static IEnumerable<ExposableObject> EnumerateEnum<T>(string name, Func<object, object> valueProvider) where T : Enum
        {
            bool IsFlag = typeof(T).GetCustomAttribute<FlagsAttribute>() != null;

            foreach (var enumvalue in Enum.GetValues(typeof(T)))
            {
                // Each loop pass declares a fresh enumvalue, so every closure tests its own member
                // rather than the last one.
                var func = new Func<object, object>((object source) =>
                {
                    var raw = valueProvider(source);
                    if(raw != null)
                    {
                        var value = (T)raw;
                        if (IsFlag)
                        {
                            // Flags enums test membership with HasFlag, so a None member whose
                            // value is 0 always reads true.
                            return value.HasFlag((T)enumvalue);
                        }
                        else
                        {
                            return value.Equals((T)enumvalue);
                        }
                    }
                    // A null from the provider reads false for every member instead of failing the
                    // cast.
                    return false;
                });

                yield return new ExposableObject(name + ".Is" + enumvalue.ToString(), func);
            }
        }
    }
    public class HiddenAttribute : Attribute
    {
        public HiddenAttribute()
        {
        }
    }
}

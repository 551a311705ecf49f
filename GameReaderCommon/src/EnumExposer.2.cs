/*
 * Turns an enum value into one boolean entry per enum member, named "Is" plus the member name. For
 * [Flags] enums an entry is true when the value has that flag, so a zero-valued member is always
 * true; otherwise only equality counts. Each lambda ignores its argument and reads CurrentValue,
 * fixed at construction.
 */
using GameReaderCommon;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace GameReaderCommon
{
    public class EnumExposer<T> : IExposable where T : Enum
    {
        public EnumExposer(T value)
        {
            IsFlag = typeof(T).GetCustomAttribute<FlagsAttribute>() != null;
            CurrentValue = value;
        }

        public Func<T> GetValue { get; }
        public bool IsFlag { get; }

        public T CurrentValue { get; }

        public IEnumerable<ExposableObject> GetValues()
        {
            foreach (var value in Enum.GetValues(typeof(T)))
            {
                yield return new ExposableObject("Is" + value.ToString(), source => CurrentValue != null ? (IsFlag ? (object)CurrentValue.HasFlag((T)value) : (object)CurrentValue.Equals((T)value)) : (object)false);
            }
        }
    }
}

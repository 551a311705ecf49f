/*
 * Builds marshal-ready struct values for shared-memory reading. CreateZeroInitialized produces a T
 * by marshaling a zeroed unmanaged block of T's marshaled size. FillSharedMemory instead walks
 * public fields by reflection, recursing into nested structs and MarshalAs-sized arrays, so none
 * of them stay null or empty. The generic overload boxes the struct so the recursive object
 * overload can set fields in place.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace GameReaderCommon
{
    public class SharedMemoryHelper
    {
        public static T CreateZeroInitialized<T>() where T : struct
        {
            IntPtr buffer = IntPtr.Zero;
            try
            {
                // Marshal.SizeOf gives the unmanaged layout size, including fixed MarshalAs
                // buffers, so the zeroed block matches what PtrToStructure reads.
                var size = Marshal.SizeOf(typeof(T));
                buffer = Marshal.AllocHGlobal(size);
                ZeroMemory(buffer, size);

                return (T)Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                // If AllocHGlobal throws, buffer is still IntPtr.Zero and nothing is freed.
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }

        /// <summary>
        /// Clears the block one byte at a time, because AllocHGlobal does not zero memory.
        /// </summary>
        private static unsafe void ZeroMemory(IntPtr ptr, int size)
        {
            var p = (byte*)ptr.ToPointer();
            for (var i = 0; i < size; i++)
            {
                p[i] = 0;
            }
        }

        /// <summary>
        /// As FillSharedMemory(ref object) below, for a struct variable: it is boxed, filled, and
        /// written back.
        /// </summary>
        public static void FillSharedMemory<T>(ref T res) where T : struct
        {
            object boxed = res;
            FillSharedMemory(ref boxed);
            res = (T)boxed;
        }

        public static void FillSharedMemory(ref object res)
        {
            if (new StackTrace().FrameCount > 400)
            {
                // Prevent StackOverflowException due to endless loop here, Visual Studio will show an error then.
                Debugger.Break();
            }

            // Only public instance fields are filled, so private fields keep their defaults.
            var fields = res.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance);
            foreach (FieldInfo field in fields)
            {
                if (field.FieldType.IsArray)
                {
                    // Arrays without a MarshalAs attribute are skipped and keep their current
                    // value.
                    var arrayAttribute = field.GetCustomAttributes(typeof(MarshalAsAttribute), true).FirstOrDefault() as MarshalAsAttribute;
                    if (arrayAttribute != null)
                    {
                        // Any existing array is replaced. With SizeConst 4, a new four-element
                        // array is made, and each element is created and filled before it is
                        // stored.
                        field.SetValue(res, Array.CreateInstance(field.FieldType.GetElementType(), arrayAttribute.SizeConst));
                        for (int i = 0; i < arrayAttribute.SizeConst; i++)
                        {
                            object elementObject = Activator.CreateInstance(field.FieldType.GetElementType());
                            FillSharedMemory(ref elementObject);
                            (field.GetValue(res) as Array).SetValue(elementObject, i);
                        }
                    }
                }
                else if (field.FieldType.IsValueType && !field.FieldType.IsPrimitive && !field.FieldType.IsEnum)
                {
                    // For a Nullable<X> field, an X is created and filled. Primitive and enum
                    // fields never reach this branch and keep their values.
                    object newFieldValue = Activator.CreateInstance(Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType);

                    FillSharedMemory(ref newFieldValue);

                    field.SetValue(res, newFieldValue);
                }
            }
        }
    }
}

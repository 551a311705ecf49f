/*
 * Reads and writes a named property on arbitrary objects through delegates compiled once from
 * generated IL, so repeated access skips reflection invocation. The constructor looks up the
 * property and builds a getter and a setter handler as far as the property allows. GetValue and
 * SetValue then call them, and throw InvalidOperationException when the needed handler was not
 * built.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace SimHub.Plugins.DataPlugins.DataCore
{
    public class PropertyAccessor
    {
        protected delegate object GetValueHandler(object component);
        /// <summary>
        /// Null when the property cannot be read, which makes GetValue throw.
        /// </summary>
        private GetValueHandler getValueHandler;

        protected delegate void SetValueHandler(object component, object value);
        /// <summary>
        /// Null when the property cannot be written or its setter is not public, which makes
        /// SetValue throw.
        /// </summary>
        private SetValueHandler setValueHandler;

        public PropertyAccessor(Type ownerType, string propertyName)
        {
            // Type.GetProperty with no binding flags finds only public properties.
            PropertyInfo propertyInfo = ownerType.GetProperty(propertyName);

            // create the dynamic get method 
            if (propertyInfo.CanRead)
                getValueHandler = CreateGetValueHandler(propertyInfo);

            // create the dynamic set method 
            if (propertyInfo.CanWrite)
                setValueHandler = CreateSetValueHandler(propertyInfo);
        }

        public object GetValue(object component)
        {
            if (getValueHandler == null)
                throw new InvalidOperationException();

            return getValueHandler(component);
        }

        public void SetValue(object component, object value)
        {
            if (setValueHandler == null)
                throw new InvalidOperationException();

            setValueHandler(component, value);
        }

        protected virtual GetValueHandler CreateGetValueHandler(PropertyInfo propertyInfo)
        {
            MethodInfo getMethodInfo = propertyInfo.GetGetMethod();

            // Create the dynamic method 
            DynamicMethod dynamicMethod =
                new DynamicMethod("GetValue", typeof(object), new Type[] { typeof(object) }, typeof(PropertyAccessor), true);
            // Giving an owner type with skipVisibility true attaches the method to this class and
            // skips access checks on the member it calls.
            ILGenerator il = dynamicMethod.GetILGenerator();

            il.Emit(OpCodes.Ldarg_0);  // Load the first argument 
                                       // (target object) 
            il.Emit(OpCodes.Call, getMethodInfo);   // Call the method 
            // Value-type results are boxed so every property type fits the object return type,
            // e.g. an int comes back as a boxed int.
            Type propertyType = getMethodInfo.ReturnType;
            if (propertyType.IsValueType)
                il.Emit(OpCodes.Box, propertyType);

            il.Emit(OpCodes.Ret);      // Return value 

            return dynamicMethod.CreateDelegate(typeof(GetValueHandler)) as GetValueHandler;
        }

        protected virtual SetValueHandler CreateSetValueHandler(PropertyInfo propertyInfo)
        {
            // GetSetMethod(false) returns null for a non-public setter.
            MethodInfo setMethodInfo = propertyInfo.GetSetMethod(false);
            if (setMethodInfo == null)
                return null;

            // Create the dynamic method 
            DynamicMethod dynamicMethod =
                new DynamicMethod("SetValue", typeof(void), new Type[] { typeof(object), typeof(object) }, typeof(PropertyAccessor), true);
            ILGenerator il = dynamicMethod.GetILGenerator();

            il.Emit(OpCodes.Ldarg_0);   // Load the first argument 
                                        // (target object) 
            il.Emit(OpCodes.Ldarg_1);   // Load the second argument 
                                        // (value object) 

            Type propertyType = setMethodInfo.GetParameters()[0].ParameterType;
            // Unbox_Any turns the passed object into the setter's value-type parameter, and a
            // boxed value of another type throws InvalidCastException. Reference types are passed
            // through as they are.
            if (propertyType.IsValueType)
                il.Emit(OpCodes.Unbox_Any, propertyType);

            il.Emit(OpCodes.Call, setMethodInfo);
            il.Emit(OpCodes.Ret);

            return dynamicMethod.CreateDelegate(typeof(SetValueHandler)) as SetValueHandler;
        }
    }
}

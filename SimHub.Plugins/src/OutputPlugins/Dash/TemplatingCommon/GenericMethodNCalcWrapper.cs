/*
 * Wraps an arbitrary delegate so NCalc can call it as a custom function. The constructor reads the
 * delegate's Invoke signature once. It rejects void methods and caches a description of each
 * parameter. On each call, InvokeGeneric evaluates the NCalc argument expressions in order,
 * converts each to the declared parameter type and invokes the delegate. The result is stored back
 * into the FunctionArgs.
 */
using NCalc;
using System;
using System.Linq;
using System.Reflection;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon
{
	public class GenericMethodNCalcWrapper
	{
		public GenericMethodNCalcWrapper(Delegate method, GenericMethodDescription desc)
		{
			try
			{
				MethodInfo mi = method.GetType().GetMethod("Invoke");

				// Expression functions must produce a value, so a void delegate cannot be wrapped
				// and the constructor throws.
				if (mi.ReturnType == typeof(void))
					throw new Exception("Methods must return a result");

				var parameters = mi.GetParameters().Select(i => new ParameterDescription(i)).ToArray();

				this.Delegate = method;
				this.InvokeMethod = mi;
				this.Parameters = parameters;
			}
			catch
			{
				throw;
			}

			Desc = desc;
		}

		/// <summary>
		/// Any conversion failure, including a missing non-nullable argument, surfaces as one
		/// exception naming the 1-based parameter number and its name from Desc.Syntax.
		/// </summary>
		internal void InvokeGeneric(FunctionArgs args)
		{
			object[] objParams = new object[this.ArgumentsCount];
			int invokeParamIdx = 0;
			int outParameterIdx = 0;

			for (int i = 0; i < Parameters.Length; i++)
			{
				var param = Parameters[i];

				try
				{
					if (param.NullableUnderlyingType != null)
					{
						// For nullable parameters a missing trailing argument becomes null, so a
						// three-parameter method can be called with two arguments when the last
						// one is nullable.
						var nativeParam = args.Parameters.Length - 1 < invokeParamIdx ? null : args.Parameters[invokeParamIdx].Evaluate();
						if (nativeParam == null)
						{
							objParams[outParameterIdx] = null;
						}
						else
						{
							// Converts to the underlying type, e.g. an evaluated double 2.0 for an
							// int? parameter becomes the int 2.
							objParams[outParameterIdx] = Convert.ChangeType(nativeParam, param.NullableUnderlyingType);
						}
					}
					else
					{
						args.Parameters[invokeParamIdx].Evaluate();
						objParams[outParameterIdx] = Convert.ChangeType(args.Parameters[invokeParamIdx].Evaluate(), param.ParameterType);
					}
				}
				catch (Exception ex)
				{
					// For example, with Syntax "value, min, max", a failure on index 1 reports
					// "parameter number 2 (min)".
					throw new Exception($"Could not convert parameter number {outParameterIdx + 1} ({GetParameterName(outParameterIdx, Desc)}) : {ex.Message}");
				}

				invokeParamIdx++;
				outParameterIdx++;
			}

			args.Result = InvokeMethod.Invoke(Delegate, objParams);
		}

		/// <summary>
		/// Returns an empty string when Syntax has fewer comma-separated names than the index
		/// requires.
		/// </summary>
		private static object GetParameterName(int outparameterIndex, GenericMethodDescription desc)
		{
			string[] names = desc.Syntax.Split(new char[] { ',' });
			if (names.Length > outparameterIndex)
				return names[outparameterIndex].Trim();
			return "";
		}
		public class ParameterDescription
		{
			public ParameterDescription(ParameterInfo parameterInfo)
			{
				ParameterInfo = parameterInfo;
				ParameterType = parameterInfo.ParameterType;
				// Non-null only for Nullable<T> parameters; InvokeGeneric uses this to choose
				// between the optional path and the required path.
				NullableUnderlyingType = Nullable.GetUnderlyingType(ParameterInfo.ParameterType);
			}

			private ParameterInfo ParameterInfo { get; }

			public Type ParameterType { get; }
			public Type NullableUnderlyingType { get; }
		}
		public Delegate Delegate { get; }
		public MethodInfo InvokeMethod { get; }
		public ParameterDescription[] Parameters { get; }
		public int ArgumentsCount => Parameters.Length;
		public GenericMethodDescription Desc { get; }
	}
}

/*
 * Evaluates JScript expression strings at run time through a small helper class that the static
 * constructor compiles in memory. All public entry points go through m_Eval or m_EvalString, which
 * call the compiled Eval or EvalString by reflection and return null when the call throws. If
 * compilation fails, the static fields stay null, every call then returns null, and the Try
 * methods report false.
 */
using System;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Globalization;

namespace Privitix.Scripting
{
	public class Eval
	{
		#region impl

		private static object m_EvalInstance = null;
		private static Type m_EvalType = null;
        /// <summary>
        /// JScript source for a class whose two static methods pass the string straight to JScript
        /// eval.
        /// </summary>
        private static readonly string JS_SRC_EVAL = @"package PrivitixJS
		{
			class Math
			{
				static function Eval(jsExp : String) : Object
				{
					return eval(jsExp);
				};

				static function EvalString(jsExp : String) : String
				{
					var a = eval(jsExp);
					return a;
				}
			}
		}";


		/// <summary>
		/// Any exception is swallowed here, so a failed compile only surfaces later as null
		/// results.
		/// </summary>
		static Eval()
		{
			try
			{
				CompilerParameters cp = new CompilerParameters();
				cp.GenerateInMemory = true;
				using (CodeDomProvider fp = CodeDomProvider.CreateProvider("JScript"))
				{
					CompilerResults cr = fp.CompileAssemblyFromSource(cp, JS_SRC_EVAL);
					Assembly a = cr.CompiledAssembly;
					m_EvalType = a.GetType("PrivitixJS.Math");
					m_EvalInstance = Activator.CreateInstance(m_EvalType);
				}
			}
			catch
			{
			}
		}

		public static bool ToBool(string strExp)
		{
			object o = m_Eval(strExp);
			double dblDiff = Math.Abs(Convert.ToDouble(o) - 1.0);
			return (o != null && dblDiff <= 1e-6);
		}

		/// <summary>
		/// Returns false with result 0 for an empty string, a null result, any exception, or a NaN
		/// or infinite value such as "1/0".
		/// </summary>
		public static bool TryEvalNumber(string strExp, out double result)
		{
			try
			{
				if (!string.IsNullOrEmpty(strExp))
				{
					object o = m_Eval(strExp);

					if (o != null)
					{
						double dblResult = Convert.ToDouble(o, CultureInfo.InvariantCulture);
						
						if(!double.IsInfinity(dblResult)
							&& !double.IsNaN(dblResult) 
							&& !double.IsNegativeInfinity(dblResult) 
							&& !double.IsPositiveInfinity(dblResult))
                        {
							result = dblResult;
							return true;
						}
					}
				}
			}
			catch
			{
			}
            
			result = 0.0;
			return false;
		}

		private static object m_Eval(string strExp)
		{
			object oRet = null;
			try
			{
				oRet = m_EvalType.InvokeMember(
					"Eval"
					, System.Reflection.BindingFlags.InvokeMethod
					, null
					, m_EvalInstance
					, new string[] { strExp } 
				);
			}
			catch
			{
			}
			return oRet;
		}

		private static string m_EvalString(string strExp)
		{
			string oRet = null;

			try
			{
				// A null result makes ToString throw; the catch turns that into a null return.
				oRet = m_EvalType.InvokeMember(
					"EvalString"
					, System.Reflection.BindingFlags.InvokeMethod
					, null
					, m_EvalInstance
					, new string[] { strExp }
				).ToString();
			}
			catch
			{
			}
			return oRet;
		}

		/// <summary>
		/// True exactly when the evaluated result was non-null and its text could be produced.
		/// </summary>
		internal static bool TryEvalString(string strExp, out string strResult)
        {
			strResult = m_EvalString(strExp);

            return strResult != null;
        }
		#endregion
	}
}

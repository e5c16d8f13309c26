// Stands in for the old Jint 0.9 API (Jint.Native array and date classes); hands the work to Jint 2.10.4.
extern alias JintReal;

using System;
using Arguments = JintReal::Jint.Runtime.Arguments;
using ArrayInstance = JintReal::Jint.Native.Array.ArrayInstance;

namespace Jint.Native
{
	/// <summary>
	/// The script's Array class, as IGlobal.ArrayClass.
	/// </summary>
	public class JsArrayConstructor
	{
		private readonly JintEngine m_engine;

		internal JsArrayConstructor(JintEngine engine)
		{
			m_engine = engine;
		}

		/// <summary>A new empty script array.</summary>
		public JsArray New()
		{
			return new JsArray((ArrayInstance)m_engine.Engine.Array.Construct(Arguments.Empty));
		}
	}

	/// <summary>
	/// The script's Date class, as IGlobal.DateClass.
	/// </summary>
	public class JsDateConstructor
	{
		private readonly JintEngine m_engine;

		internal JsDateConstructor(JintEngine engine)
		{
			m_engine = engine;
		}

		/// <summary>
		/// A script date for the instant dt. A DateTime of kind Local is converted to UTC; one of
		/// kind Utc or Unspecified is taken as UTC.
		/// </summary>
		public JsDate New(DateTime dt)
		{
			return new JsDate(m_engine.Bridge.NewDate(dt));
		}
	}
}

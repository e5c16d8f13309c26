// Stands in for the old Jint 0.9 API (Jint.Native.IGlobal); hands the work to Jint 2.10.4.
namespace Jint.Native
{
	/// <summary>
	/// The global scope of one JintEngine, as seen from .NET code that builds script values.
	/// </summary>
	public interface IGlobal
	{
		/// <summary>Makes script arrays.</summary>
		JsArrayConstructor ArrayClass { get; }

		/// <summary>Makes script dates.</summary>
		JsDateConstructor DateClass { get; }

		/// <summary>
		/// Time zone and culture the script's Date functions use; null means those of the machine.
		/// </summary>
		LocaleDelegator LocaleDelegator { get; set; }

		/// <summary>
		/// The script value for a .NET value: strings, numbers, booleans and DateTime become
		/// script values, other objects are reached through their public members; null gives null.
		/// </summary>
		JsInstance WrapClr(object value);

		/// <summary>
		/// Puts the global scope back as it was when the engine was created.
		/// </summary>
		void RestoreState();
	}

	/// <summary>
	/// The IGlobal of a JintEngine.
	/// </summary>
	internal sealed class JsGlobal : IGlobal
	{
		private readonly JintEngine m_engine;
		private readonly JsArrayConstructor m_arrayClass;
		private readonly JsDateConstructor m_dateClass;

		internal JsGlobal(JintEngine engine)
		{
			m_engine = engine;
			m_arrayClass = new JsArrayConstructor(engine);
			m_dateClass = new JsDateConstructor(engine);
		}

		internal JintEngine Engine
		{
			get { return m_engine; }
		}

		public JsArrayConstructor ArrayClass
		{
			get { return m_arrayClass; }
		}

		public JsDateConstructor DateClass
		{
			get { return m_dateClass; }
		}

		public LocaleDelegator LocaleDelegator { get; set; }

		public JsInstance WrapClr(object value)
		{
			return JsInstance.Wrap(m_engine.Bridge.ToJs(value));
		}

		public void RestoreState()
		{
			m_engine.RestoreGlobals();
		}
	}
}

using System;
using Privitix.Reflection;

namespace WelmeRel.Reporting.v3.Provider
{
	/// <summary>
	/// A column that keeps the last value of its data field since it was flushed.
	/// </summary>
	[Loadable(Installable = true, Description = "Value of a data field")]
	public class ValueColumn : Column
	{
		private object m_oValue;

		public ValueColumn()
		{
		}

		public ValueColumn(string strName, string strDescription, DataField dataField)
			: base(strName, strDescription, dataField)
		{
		}

		public override Type OutputType
		{
			// A data field without a data type makes a string column.
			get { return DataField.DataType ?? typeof(string); }
		}

		public override Type[] InputTypes
		{
			get { return new Type[] { OutputType }; }
		}

		protected override void DoEval(DataFieldResolver fncItemValueProvider)
		{
			object value = fncItemValueProvider(DataField);
			// A null value never overwrites: values 3 then null leave 3.
			if (value != null)
				m_oValue = value;
		}

		/// <summary>
		/// Returns the kept value and clears it, so the next group starts with null.
		/// </summary>
		public override object Flush()
		{
			object value = m_oValue;
			Reset();
			return value;
		}

		public override object Peek()
		{
			return m_oValue;
		}

		public override void Reset()
		{
			m_oValue = null;
		}

		/// <summary>
		/// The state is the kept value itself; RestoreState puts it back unchanged.
		/// </summary>
		public override object SaveState()
		{
			return m_oValue;
		}

		public override void RestoreState(object oState)
		{
			m_oValue = oState;
		}
	}
}

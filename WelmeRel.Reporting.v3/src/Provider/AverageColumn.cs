using System;

using Privitix.Reflection;

namespace WelmeRel.Reporting.v3.Provider
{
	[Loadable(Installable = false)]
	public class AverageColumn : ComputedColumn
	{
		/// <summary>
		/// Number of values counted
		/// </summary>
		private int m_iCount;
		/// <summary>
		/// Current sum
		/// </summary>
		private double m_dblSum;
		
		/// <summary>
		/// Default constructor, used during serialization.
		/// </summary>
		public AverageColumn() { }

		/// <summary>
		/// Constructor to set everything we need to get started.
		/// </summary>
		/// <param name="strName">Name to be outputed in grid</param>
		/// <param name="strDescription">What does this do?</param>
		/// <param name="field">Which field does this calculate on</param>
		public AverageColumn(string strName, string strDescription, DataField field)
			: base(strName, strDescription, field) { }

		/// <summary>
		/// Always a double as output type.
		/// </summary>
		public override System.Type OutputType
		{
			get
			{
				return typeof(double);
			}
		}
		/// <summary>
		/// Doubles and ints
		/// </summary>
		public override System.Type[] InputTypes
		{
			get
			{
				return new Type[] { typeof(double), typeof(int) };
			}
		}
		/// <summary>
		/// If the field is a double or an int, add it to the sum.
		/// </summary>
		protected override void DoEval(DataFieldResolver fncItemValueProvider)
		{
            object current = fncItemValueProvider(DataField);
            // Only boxed double or int values count. Nulls and other types are skipped and do not
            // change the count.
            if (current != null && (current is double || current is int))
            {
                double dblCurrent = Convert.ToDouble(current);
                m_dblSum += dblCurrent;
                ++m_iCount;
            }
		}
		/// <summary>
		/// Return average and reset count and sum to 0
		/// </summary>
		public override object Flush()
		{
			// Reads the average before clearing, so the value of the group just ended is returned.
			double avg = (double)Peek();       // get the average
			m_iCount = 0;			// reset
			m_dblSum = 0;
			return avg;
		}
		/// <summary>
		/// Return calculated average.
		/// </summary>
		public override object Peek()
		{
			// With no values the division gives NaN (0/0). That case, and any infinity, is
			// reported as 0.
			double avg =  m_dblSum / m_iCount;
			if (double.IsNaN(avg) || double.IsInfinity(avg))
			{
				avg = 0;
			}
			return avg;
		}
		/// <summary>
		/// Reset count and sum.
		/// </summary>
		public override void Reset()
		{
			m_iCount = 0;
			m_dblSum = 0;
		}
		/// <summary>
		/// Return a clone of the state for a page break.
		/// </summary>
		public override object SaveState()
		{
			// Returns count then sum. RestoreState expects exactly this two-element layout and
			// these boxed types.
			return new object[]{m_iCount, m_dblSum};
		}
		/// <summary>
		/// Revert to a saved state.
		/// </summary>
		public override void RestoreState(object oState)
		{
            object[] savedState = oState as object[];
            // Input that is not a two-element array is ignored and leaves the current state
            // unchanged.
            if (savedState != null && savedState.Length == 2)
            {
                // The unboxing casts throw if the elements are not an int and a double.
                m_iCount = (int)savedState[0];
                m_dblSum = (double)savedState[1];
            }
		}
        /// <summary>
        /// Average
        /// </summary>
        public override string TypeDisplayName { get { return "Average";  }}
	}
}

/*
 * Holds one mapping from a device input field to an output field, with the multiplicator, constant
 * and flags that control it, and computes the output value. Calculate applies x * multiplicator +
 * constant when the multiplicator parses as a number, and otherwise hands the multiplicator to
 * CalculateFormula, which reads it as piecewise-linear intervals. Equality and hashing use only
 * the two field IDs and the dictionary ID.
 */
using System;
using Privitix.Serialization;

namespace Privitix.Message
{
	/// <summary>
	/// A dictionary entry
	/// </summary>
	[Serialize]
	public struct MessageFieldDictionaryEntry
	{
		private Int32 _iDictionaryEntryId;
		private Int32 _iDictionaryId;
		private MessageField _InField;
		private MessageField _OutField;
		private String _strMultiplicator;
		private Double _dConstant;
		private bool _bEnabled;
		private bool _bSaveWithPos;
		private bool _bSaveChangesOnly;

		internal MessageFieldDictionaryEntry(
			Int32 iDictionaryEntryId,
			Int32 iDictionaryId,
			MessageField inField,
			MessageField outField,
			String dMultiplicator,
			Double dConstant,
			bool bEnabled,
			bool bSaveWithPos,
			bool bSaveChangesOnly
			)
		{
			_iDictionaryEntryId = iDictionaryEntryId;
			_iDictionaryId = iDictionaryId;
			_InField = inField;
			_OutField = outField;
			_strMultiplicator = dMultiplicator;
			_dConstant = dConstant;
			_bEnabled = bEnabled;
			_bSaveWithPos = bSaveWithPos;
			_bSaveChangesOnly = bSaveChangesOnly;
		}

		/// <summary>
		/// Get the ID identifier of this entry.
		/// </summary>
		public Int32 ID
		{
			get
			{
				return _iDictionaryEntryId;
			}
		}

		[Serialize]
		public MessageField InMessageField
		{
			get
			{
				return _InField;
			}
		}

		[Serialize]
		public MessageField OutMessageField
		{
			get
			{
				return _OutField;
			}
		}

		[Serialize]
		public Int32 DictionaryId
		{
			get
			{
				return _iDictionaryId;
			}
		}

		[Serialize]
		public String Multiplicator
		{
			get
			{
				return _strMultiplicator;
			}
		}

		[Serialize]
		public Double Constant
		{
			get
			{
				return _dConstant;
			}
		}

		[Serialize]
		public bool Enabled
		{
			get
			{
				return _bEnabled;
			}
		}

		[Serialize]
		public bool SaveChangesOnly
		{
			get
			{
				return _bSaveChangesOnly;
			}
		}

		public object Calculate(Object objInValue)
		{
			object objCalcValue = objInValue;

			// objInValue must not be null, because GetType is called on it. Only Double, Int32,
			// float and Int64 values are computed; any other type, such as a string or Int16, is
			// returned unchanged.
			Type type = objInValue.GetType();
			//if value is numeric, calculate it with the equation using multiplicator and constant.
			if ((type == typeof(Double)) || (type == typeof(Int32)) || (type == typeof(float)) || (type == typeof(Int64)))
			{
				double mult = 0;

				// can directly parse it to a double
				if (Double.TryParse(this.Multiplicator,
					System.Globalization.NumberStyles.Any, 
					System.Globalization.NumberFormatInfo.InvariantInfo, 
					out mult))
				{
					// Example: input 4, multiplicator "2.5" and constant 1 give 4 * 2.5 + 1 =
					// 11.0, returned as a double.
					objCalcValue = Convert.ToDouble(objInValue, System.Globalization.NumberFormatInfo.InvariantInfo) * mult + this.Constant;
				}
				else	// Evaluate it as an equation
				{
					objCalcValue = CalculateFormula(this.Multiplicator, objInValue);
				}
			}

			return objCalcValue;
		}

		static public object CalculateFormula(string strFormula, Object objInValue)
		{
			Object objResult = (double)0;

			try
			{
				double conv_val = Convert.ToDouble(objInValue, System.Globalization.NumberFormatInfo.InvariantInfo);
				// The formula is a comma-separated list of "a:b#c:d" parts, each mapping the input
				// range a..b linearly onto c..d, or "a:b#null" to yield null. Commas split the
				// parts, so numbers must use '.' as the decimal point.
				string[] intervals = strFormula.Split(new char[] { ',' });

				foreach (string intv in intervals)
				{
					string newintv = intv.Trim();
					string[] formula = newintv.Split(new char[] { '#' });
					string[] line = formula[0].Trim().Split(new char[] { ':' });

					double ininterv = Double.Parse(line[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);
					double outinterv = Double.Parse(line[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);

					// Bounds may come in either order, and the first matching part wins; if no
					// part matches, the result stays 0.0.
					if ((conv_val >= ininterv && conv_val <= outinterv) ||
						(conv_val >= outinterv && conv_val <= ininterv))
					{
						// return null value
						if (String.Compare(formula[1].Trim(), "null", true) == 0)
						{
							objResult = null;
							break;
						}

						// We found our interval!
						//We have 2 points... slope = P2Y - P1Y/ P2X - P1X
						string[] val12 = formula[1].Split(new char[] { ':' });
						double val1 = Double.Parse(val12[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);
						double val2 = Double.Parse(val12[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.NumberFormatInfo.InvariantInfo);

						// A zero-width range such as "5:5#7:9" returns the first value, here 7.
						if (outinterv - ininterv == 0)
						{
							objResult = val1;
						}
						else
						{
							// The slope
							double m = (val2 - val1) / (outinterv - ininterv);
							// Example: "0:10#0:100" with input 5 gives m = (100 - 0) / (10 - 0) =
							// 10, then 10 * (5 - 0) + 0 = 50.
							objResult = (m * (conv_val - ininterv) + val1);
						}
						break;
					}
				}
			}
			catch (System.Exception)
			{
				// Any error, we will just return 0.
			}
			
			// Every parse or conversion error is thrown before a result is assigned, so after the
			// catch such input yields 0.0.
			return objResult;
		}


		/// <summary>
		/// Equal if the input fields, output fields and dictionaries are equal
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		override public bool Equals(object obj)
		{
			MessageFieldDictionaryEntry entry = (MessageFieldDictionaryEntry)obj;
			// The multiplicator, constant and flags play no part, so two entries that map the same
			// fields in one dictionary are equal.
			return entry.InMessageField.ID == this.InMessageField.ID && entry.OutMessageField.ID == this.OutMessageField.ID
				 && entry.DictionaryId == this.DictionaryId;
		}

		override public int GetHashCode()
		{
			// Equality uses only the field IDs and dictionary ID, so the hash uses the same values.
			unchecked
			{
				return (InMessageField.ID.GetHashCode() * 397) ^ (OutMessageField.ID.GetHashCode() * 31) ^ DictionaryId;
			}
		}

		override public String ToString()
		{
			return String.Format("In: {0}, Out: {1}, Multiplicator: {2}, Constant: {3}, Enabled: {4}, SaveChangesOnly: {5}", InMessageField, OutMessageField, Multiplicator != null ? Multiplicator : "", Constant, Enabled, SaveChangesOnly);
		}
	}
}

/*
 * Exposes an analog expression's compare value and math operator as columns of the parent
 * expression row, reading and writing them through the base DAO accessors.
 */
using System;
using Privitix.DAO;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Event.DAO
{
	public class AnalogMessageExpressionDAOSQL: MessageExpressionDAOSQL
	{
		public AnalogMessageExpressionDAOSQL() : base(true) 
		{
		}

		public double CompareValue
		{
			get{return GetDouble(PARENT_TABLE_NAME, "value_double");}
			set{SetDouble(PARENT_TABLE_NAME, "value_double", value);}
		}
		
		public MathOperators MathOperator
		{
			get
			{
				// A null or empty column yields NONE, while a string naming no member makes
				// Enum.Parse throw.
				MathOperators valueReturn = MathOperators.NONE;
				string strfound = GetString(PARENT_TABLE_NAME, "math_operator");
				if (!string.IsNullOrEmpty(strfound))
				{
					valueReturn = (MathOperators)Enum.Parse(typeof(MathOperators), strfound);
				}
				return valueReturn;
			}
			set
			{
				// The member name is stored, not its number, so renaming a member leaves saved
				// rows unreadable by the getter.
				SetString(PARENT_TABLE_NAME, "math_operator", value.ToString());
			}
		}
	}
}

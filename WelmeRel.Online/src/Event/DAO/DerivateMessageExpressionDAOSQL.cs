/*
 * Maps a derivative expression's compare value, minimum delta-y filter and denominator to columns
 * of the parent expression row.
 */
using Privitix.DAO;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Event.DAO
{
	public class DerivateMessageExpressionDAOSQL : MessageExpressionDAOSQL
	{
		public DerivateMessageExpressionDAOSQL() : base()
		{
		}

		public double CompareValue
		{
			get{return GetDouble(PARENT_TABLE_NAME, "value_double");}
			set{SetDouble(PARENT_TABLE_NAME, "value_double", value);}
		}		
		public double MinDeltaY
		{			
			get{return GetDouble(PARENT_TABLE_NAME, "min_delta_y_filter");}
			set{SetDouble(PARENT_TABLE_NAME, "min_delta_y_filter", value);}
		}
		public DeltaExpressionDenominator Denominator
		{
			get
			{
				// Distance is also the answer when the column holds -1.
				DeltaExpressionDenominator valueReturn = DeltaExpressionDenominator.Distance;
				int iFound = GetInteger(PARENT_TABLE_NAME, "denominator");
				// Use -1 as null as PostgreSQL does not handle int32 as null type.
				if (iFound != -1)
				{
					// Any number other than -1 is cast with no range check, so for example 7
					// yields (DeltaExpressionDenominator)7 even if no member has that value.
					valueReturn = (DeltaExpressionDenominator)iFound;
				}
				return valueReturn;
			}
			set
			{
				// The setter stores the enum's number; no path here writes -1 back.
				SetInteger(PARENT_TABLE_NAME, "denominator", (int)value);
			}
		}
	}
}

/*
 * Exposes one boolean compare value, read from and written to the value_boolean column of the
 * parent table.
 */
using Privitix.DAO;
using Privitix.Reflection.DAO;
using System.Data.Common;
using Privitix.Time;

namespace WelmeRel.Online.Event.DAO
{
	/// <summary>
	/// Digital expressions compare against one stored boolean.
	/// </summary>
	public class DigitalMessageExpressionDAOSQL : MessageExpressionDAOSQL
	{
		/// <summary>
		/// Passes true to the base constructor, as the analog expression DAO does.
		/// </summary>
		public DigitalMessageExpressionDAOSQL() : base(true) 
		{
		}
		
		public bool CompareValue
		{
			get{return GetBool(PARENT_TABLE_NAME, "value_boolean");}
			set{SetBool(PARENT_TABLE_NAME, "value_boolean", value);}
		}
	}
}

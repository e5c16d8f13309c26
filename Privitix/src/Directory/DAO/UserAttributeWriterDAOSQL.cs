/*
 * Points the shared attribute writer at user links: child rows go to the user_attribute table,
 * keyed by its user_id column.
 */
using Privitix.DAO;
using Privitix.Directory.DAO;

namespace Privitix.Directory.DAO
{
	public abstract class UserAttributeWriterDAOSQL : AttributeWriterDAO
	{
		public UserAttributeWriterDAOSQL()
		{
		}
		
		protected override string ChildTableName
		{
			get
			{
				return "user_attribute";
			}
		}
		
		protected override string SelectorIDColumn
		{
			get
			{
				return "user_id";
			}
		}
	}
}

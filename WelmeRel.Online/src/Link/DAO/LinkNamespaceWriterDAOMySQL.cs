/*
 * A concrete subclass of the abstract link namespace writer that adds nothing to its shared SQL
 * behaviour.
 */
namespace WelmeRel.Online.Link.DAO
{
	#region Using Directives

	using System.Data.Common;
	using Privitix.DAO;

	#endregion

	public class LinkNamespaceWriterDAOMySQL : LinkNamespaceWriterDAOSQL
	{
		#region constructors
		public LinkNamespaceWriterDAOMySQL()
		{
			// Intentionally left blank.
		}
		#endregion
	}
}

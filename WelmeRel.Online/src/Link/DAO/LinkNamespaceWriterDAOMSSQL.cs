/*
 * Defines the MSSQL symbol and declares a concrete, otherwise empty subclass of the shared link
 * namespace writer.
 */
#define MSSQL

namespace WelmeRel.Online.Link.DAO
{
	#region Using Directives

	using System.Data.Common;
	using Privitix.DAO;

	#endregion

	public class LinkNamespaceWriterDAOMSSQL : LinkNamespaceWriterDAOSQL
	{
		#region constructors
		public LinkNamespaceWriterDAOMSSQL()
		{
			// Intentionally left blank.
		}
		#endregion
	}
}

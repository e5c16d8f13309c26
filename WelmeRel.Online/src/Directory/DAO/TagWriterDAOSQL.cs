using System;
using System.Data.Common;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.DAO;

namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Kept only as an alias of the Privitix.Directory version, and the base of
	/// GeofenceTagWriterDAOSQL.
	/// </summary>
	[Obsolete("Use: Privitix.Directory.DAO.TagWriterDAOSQL")]
	public abstract class TagWriterDAOSQL : Privitix.Directory.DAO.TagWriterDAOSQL
	{
	}
}

using System;
using System.Data.Common;
using Privitix.Directory;
using Privitix.Directory.DAO;

namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Kept only as an alias of the Privitix.Directory version.
	/// </summary>
	[Obsolete("Use: Privitix.Directory.DAO.UserTagWriterDAOSQL")]
	public class UserTagWriterDAOSQL : Privitix.Directory.DAO.UserTagWriterDAOSQL
	{
	}
}

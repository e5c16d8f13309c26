using System;
using Privitix.Directory;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Kept only as an alias of the Privitix.Directory version.
	/// </summary>
	[Obsolete("Use: Privitix.Directory.DAO.TagReaderDAOSQL")]
	public abstract class TagReaderDAOSQL<T> : Privitix.Directory.DAO.TagReaderDAOSQL<T> where T : Tag
	{
	}
}

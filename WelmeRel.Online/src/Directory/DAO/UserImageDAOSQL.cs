/*
 * Declares a class with no members, so it holds no state and does nothing.
 */
using Privitix.DAO;
using System.IO;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
	public class UserImageDAOSQL
	{

	}
}

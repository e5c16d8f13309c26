/*
 * Declares an empty internal class in the WelmeRel.Online.Net namespace, with no members.
 */
using System.Data.OleDb;
using WelmeRel.Online;

using Privitix;
using Privitix.DAO;

using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Net
{
	class ProviderBagWriter
	{
	}
}

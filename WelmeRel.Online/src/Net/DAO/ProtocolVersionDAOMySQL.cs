/*
 * Concrete, publicly constructible form of the abstract ProtocolVersionDAOSQL; all behaviour is
 * inherited.
 */
using Privitix.DAO;
using NLog;

namespace WelmeRel.Online.Net.DAO
{
	public class ProtocolVersionDAOMySQL : ProtocolVersionDAOSQL
	{
		public ProtocolVersionDAOMySQL()
		{
		}
	}
}

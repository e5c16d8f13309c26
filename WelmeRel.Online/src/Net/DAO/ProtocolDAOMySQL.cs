/*
 * Concrete, publicly constructible form of the abstract ProtocolDAOSQL; all behaviour is
 * inherited.
 */
using WelmeRel.Online.Net;
using Privitix.DAO;
using NLog;

namespace WelmeRel.Online.Net.DAO
{
	public class ProtocolDAOMySQL : ProtocolDAOSQL
	{
		public ProtocolDAOMySQL()
		{
		}
	}
}

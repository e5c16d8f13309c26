using System;

using Privitix.DAO;

namespace WelmeRel.Online.Message.v5.DAO
{
	/// <summary>
	/// Base Database Access Object layer for gate messages.
	/// </summary>
	public class GateMessageWriterDAOSQL : DAOBase, Message.DAO.IGateMessageWriterDAOSQL
	{
	}


}

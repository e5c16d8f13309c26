using System;
using System.Data.SqlClient;

using Privitix.DAO;
using WelmeRel.Online.Directory;
using Privitix.Geo;


namespace WelmeRel.Online.Message.v5.DAO
{
	/// <summary>
	/// Writer Database Access Object layer for SQL Server.
	/// </summary>
	public class GateMessageWriterDAOMSSQL : GateMessageWriterDAOSQL
	{

	}

	/// <summary>
	/// Writes the gate meta data for the MySQL database implementation.
	/// </summary>
	public class GateMessageWriterDAOMySQL : GateMessageWriterDAOSQL
	{

	}
}

/*
 * Carries the longer reporting upgrade work over the command channel. UpgradeReportingCmdBuilder
 * packs the from and to versions into two FRVAL sentences routed to the command user's _BACKGROUND
 * device. UpgradeReportingCmdExe, which has the same _UpgradeReporting name, reads them in
 * DoProcessSentence and acts in Commit. For source versions above 3.0.0.3019 up to 3.1.0.4829,
 * Commit rebuilds Index_key on reportv3_data_provider_state when the index check fails. It does
 * this in one transaction, with MySQL or SQL Server syntax and progress reports.
 */
using System;
using Privitix.Nmea;
using System.Data.Common;
using WelmeRel.Online.Command.Outgoing;
using Privitix.Reflection;
using System.Data;
using Privitix.DAO;

namespace WelmeRel.Reporting.v3.Install
{
	public class UpgradeReportingCmdBuilder : FRCMD
	{
		public UpgradeReportingCmdBuilder(string from, string to)
			: base(null, "_UpgradeReporting", ParameterType.Nmea, 0)
		{
			// The route targets the _BACKGROUND device owned by the command user, sent over tcp.
			WelmeRel.Online.GateUser gg = new WelmeRel.Online.GateUser();
			gg.LoadByUsername(Privitix.Directory.User.CMD_USERNAME);

			WelmeRel.Online.Directory.Device device = new WelmeRel.Online.Directory.Device();
			device.LoadByNameAndOwner("_BACKGROUND", gg);
			SetRoute(new ROUTE("device", device.ID.ToString(), "tcp"));

			AddSentence(new FRVAL("FromVersion", from));
			AddSentence(new FRVAL("ToVersion", to));
		}
	}

	[Loadable(Installable = true, Description = "Performs long running ugrade tasks for reporting")]
	public class UpgradeReportingCmdExe : OutgoingSystemCmd
	{
		/// <summary>
		/// Both versions stay null until the matching sentence arrives; Commit throws if either is
		/// still missing.
		/// </summary>
		Version m_vFrom = null;
		Version m_vTo = null;

		public override bool RequiresAck
		{
			get { return false; }
		}

		public override void Begin()
		{
		}

		public override void Rollback()
		{
		}

		public override string Name
		{
			get { return "_UpgradeReporting"; }
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}

		/// <summary>
		/// Non-FRVAL sentences and FRVALs with other names are ignored. A repeated name overwrites
		/// the earlier value, and malformed version text throws from the Version constructor.
		/// </summary>
		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence))
			{
				FRVAL nmeaVal = new FRVAL(sentence);

				if (nmeaVal.IsName("FromVersion"))
				{
					m_vFrom = new Version(nmeaVal.Value);
				}
				else if (nmeaVal.IsName("ToVersion"))
				{
					m_vTo = new Version(nmeaVal.Value);
				}
			}
		}

		public override void Commit()
		{
			if (m_vFrom == null)	throw new ArgumentException("From Version was not provided");
			if (m_vTo == null)		throw new ArgumentException("To Version was not provided");

			if (	m_vFrom > new Version("3.0.0.3019") && 
					m_vFrom <= new Version("3.1.0.4829") && 
					!m_IsIndexOK() )
			{
				using (AutoTransaction transaction = new AutoTransaction())
				{
					SqlExecDAO sqlexec = new SqlExecDAO();

					// Progress counts steps 1 to 3 of 3 and is flushed after each step, so it is
					// reported during the long index build.
					UpdateProgress(1, 3, "DROP INDEX", null);
					DoFlushProgress();
					if( DAOFactory.DatabaseType == "MySQL" )
					{
						sqlexec.ExecuteNonQuery( "ALTER TABLE reportv3_data_provider_state DROP INDEX Index_key" );
						UpdateProgress(2, 3, "CREATE INDEX", null);
						DoFlushProgress();

						sqlexec.ExecuteNonQuery( 
							"ALTER TABLE reportv3_data_provider_state ADD INDEX Index_key " +
							"(report_data_provider_id,application_id,state_checkpoint,key_hash,process_time) " +
							"USING BTREE");
					}
					else
					{
						sqlexec.ExecuteNonQuery( "DROP INDEX Index_key ON reportv3_data_provider_state");
						UpdateProgress(2, 3, "CREATE INDEX", null);
						DoFlushProgress();

						sqlexec.ExecuteNonQuery( 
							"CREATE INDEX Index_key " +
							"ON reportv3_data_provider_state (report_data_provider_id,application_id,state_checkpoint,key_hash,process_time)"
							);
					}

					UpdateProgress(3, 3, "Reindexing completed", null);
					DoFlushProgress();
					transaction.Commit();
				}
			}

			base.Commit();
		}

		/// <summary>
		/// Returns true only when exactly five of the named columns are found in Index_key. Any
		/// exception leaves the result true, which skips the rebuild.
		/// </summary>
		private bool m_IsIndexOK()
		{
			bool res = true;
			try
			{
				SqlExecDAO sqlexec = new SqlExecDAO();
				if( DAOFactory.DatabaseType == "MySQL")
				{
					string sql = "SHOW INDEX FROM reportv3_data_provider_state WHERE Key_name = 'Index_key' AND Column_name IN ('report_data_provider_id', 'application_id', 'state_checkpoint','key_hash', 'process_time')";
					sqlexec.DataSet.Tables.Add("tmp_reporting_upgrade");
					sqlexec.Fill( sql, "tmp_reporting_upgrade" );
					// SHOW INDEX returns one row per indexed column. Tables[0] is the table added
					// just above, and five rows means all the listed columns are present.
					res = sqlexec.DataSet.Tables[0].Rows.Count == 5;
				}
				else
				{
					string sql = "SELECT COUNT(*) " +
					"FROM sys.indexes ind " +
					"JOIN sys.index_columns ic ON  ind.object_id = ic.object_id and ind.index_id = ic.index_id " +
					"JOIN sys.columns col ON ic.object_id = col.object_id and ic.column_id = col.column_id " +
					"JOIN sys.tables t ON ind.object_id = t.object_id WHERE ind.name = 'Index_key'" +
					"\tAND t.name = 'reportv3_data_provider_state' AND col.name IN " +
					"('report_data_provider_id', 'application_id', 'state_checkpoint','key_hash', 'process_time')";
					
					// Counts the matching columns through the SQL Server catalog views; COUNT(*)
					// is converted to Int64 before comparing with 5.
					res = Convert.ToInt64( sqlexec.ExecuteScalar(sql) ) == 5;
				}
			}
			catch
			{
			}

			return res;
		}

		/// <summary>
		/// Bare DAOBase subclass used here to run the index statements.
		/// </summary>
		private class SqlExecDAO : DAOBase
		{
			public SqlExecDAO()
				: base((string)null)
			{
			}
		}
	}
}

/*
 * Reads outgoing gate commands as GateCmdBag objects. Each public query stores its SQL in
 * m_strSQL, and GetSqlCommand hands that SQL to the base reader. m_Execute then streams the rows,
 * using LangModule to translate each command name when a module is set. m_Execute is an iterator,
 * so base.Execute is not called until the returned sequence is first enumerated.
 */
using System.Text;
using System.Data;

using Privitix.DAO;

namespace WelmeRel.Online.Command.DAO
{
	public class GateCmdBagReaderDAO : DAOReaderBase
	{
		string m_strSQL = null;

		public System.Collections.Generic.IEnumerable<GateCmdBag> GetAllCommands()
		{
			// DISTINCT removes the repeats created by the join to device, which yields one row per
			// device. The LIKE pattern with ESCAPE '$' excludes names that begin with a literal
			// underscore.
			m_strSQL = "SELECT DISTINCT gc.*, ddgc.transport, ddgc.alias_id "
				+ "FROM gate_command gc "
				+ "INNER JOIN device_def_gate_command ddgc "
				+ "ON ddgc.gate_command_id = gc.gate_command_id "
				+ "INNER JOIN device d "
				+ "ON d.dev_def_id = ddgc.dev_def_id "
				+ "WHERE gc.outgoing = 1 AND gc.name NOT LIKE '$_%' ESCAPE '$'";

			return m_Execute();
		}

		public System.Collections.Generic.IEnumerable<GateCmdBag> GetByDevice(int iDeviceID, bool bExcludeSpecial)
		{
			// Filtering on a single device makes DISTINCT unnecessary. Excluding special commands
			// also keeps rows whose special value is NULL. The device ID is an int, so it is
			// concatenated without escaping.
			m_strSQL = "SELECT gc.*, ddgc.transport, ddgc.alias_id "
				+ "FROM gate_command gc "
				+ "INNER JOIN device_def_gate_command ddgc "
				+ "ON ddgc.gate_command_id = gc.gate_command_id "
				+ "INNER JOIN device d "
				+ "ON d.dev_def_id = ddgc.dev_def_id "
				+ "WHERE d.device_id = " + iDeviceID + " AND gc.outgoing = 1" + (bExcludeSpecial ? " AND (gc.special = 0 OR gc.special IS NULL) " : string.Empty)
				+ " ORDER BY gc.name ASC";

			return m_Execute();
		}

        /// <summary>
        /// Get the number of device types that uses this Command
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public int GetNumInstances(GateCmd cmd) {
            // Counts the command's rows in device_def_gate_command, meaning one per device
            // definition linked to it. All matching bags are materialised just to take the count.
            this.m_strSQL = string.Format("SELECT gc.*, ddgc.transport, ddgc.alias_id " +
                "FROM gate_command gc " +
                "INNER JOIN device_def_gate_command ddgc " +
                "ON ddgc.gate_command_id = gc.gate_command_id " +
                " WHERE gc.gate_command_id = {0}", cmd.ID);
            System.Collections.Generic.List<GateCmdBag> res = new System.Collections.Generic.List<GateCmdBag>(this.m_Execute());
            return res.Count;
        }



		Privitix.Localization.Language.Module m_langModule = null;
		public Privitix.Localization.Language.Module LangModule
		{
			get
			{
				return m_langModule;
			}

			set
			{
				m_langModule = value;
			}
		}

		private System.Collections.Generic.IEnumerable<GateCmdBag> m_Execute()
		{
			foreach (IDataReader reader in base.Execute())
			{
				string strName = base.GetString("name");

				string strDisplayName = strName;
				// Without a language module, the display name is the raw command name.
				if (m_langModule != null)
				{
					strDisplayName = m_langModule.Server[strName];
				}

				GateCmdBag bag = new GateCmdBag(base.GetInteger("gate_command_id"),
												strName,
												strDisplayName,
												base.GetString("description"),
											 base.GetString("namespace"),
												base.GetBool("outgoing"),
												base.GetBool("special"),
												base.GetString("transport"),
                                                 base.GetInteger("alias_id"));

				yield return bag;
			}
		}



		#region DAO
		protected override string GetSqlCommand()
		{
			return m_strSQL;
        }
        #endregion
	}
}

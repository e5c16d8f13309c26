/*
 * Reads command tags. GetByCommandAndApplication selects the tags of one application that are
 * linked to one gate command through tag_commands, limited to the CommandTagWriter bo_type. The
 * generic tag reader base then runs the query and builds CommandTag objects through CreateTag. The
 * overrides name tag_commands and gate_command_id as the reference table and column. The MySQL and
 * MSSQL subclasses add nothing.
 */
using System.Collections.Generic;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Class that represents a CommandTag DAO reader for MySQL.
    /// </summary>
    public class CommandTagReaderDAOMySQL : CommandTagReaderDAOSQL
    {
        public CommandTagReaderDAOMySQL()
            : base()
        {}
    }

    /// <summary>
    /// Class that represents a CommandTag DAO reader for MSSql
    /// </summary>
    public class CommandTagReaderDAOMSSQL : CommandTagReaderDAOSQL
    {
        public CommandTagReaderDAOMSSQL()
            : base()
        {}
    }

    /// <summary>
    /// Class that represents a CommandTag DAO reader for SQL.
    /// </summary>
    public class CommandTagReaderDAOSQL : TagReaderDAOSQL<CommandTag>
    {
        public CommandTagReaderDAOSQL() : base()
        {}

        public IEnumerable<CommandTag> GetByCommandAndApplication(int iCommandID, int iApplicationID)
        {
            // For command 5 and application 2 the filter becomes tc.gate_command_id = 5 AND
            // t.application_id = 2. Unlike the application tag queries, role_tag_kind is not
            // filtered and no order is set.
            m_strSQL = "SELECT * FROM tag t JOIN tag_commands tc ON tc.tag_id = t.tag_id " +
                "WHERE tc.gate_command_id = " + iCommandID + " AND t.application_id = " + iApplicationID +
                " AND t.bo_type = '" + typeof(CommandTagWriter).FullName + "'";

            return ExecuteTagReader();
        }

        protected override string GetReferenceTable()
        {
            return CommandTagWriterDAOSQL.TAG_COMMANDS_TABLE;
        }

        protected override string GetReferenceColumn()
        {
            return CommandTagWriterDAOSQL.TAG_COMMANDS_COMMAND_ID_COLUMN;
        }

        protected override CommandTag CreateTag(int iID, string strName, string strDescription,
            int iApplicationID, int iKind, List<int> listRefIDs)
        {
            // iKind is not passed on, because CommandTag is built without a kind.
            return new CommandTag(iID, strName, strDescription, iApplicationID, listRefIDs);
        }
    }
}

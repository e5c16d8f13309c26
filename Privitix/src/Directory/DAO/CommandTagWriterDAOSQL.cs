using System;
using System.Collections.Generic;

using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Class that represents a CommandTag DAO writer for MySQL.
    /// </summary>
    public class CommandTagWriterDAOMySQL : CommandTagWriterDAOSQL
    {
        public CommandTagWriterDAOMySQL() : base()
        {}
    }

    /// <summary>
    /// Class that represents a CommandTag DAO writer for MSSQL.
    /// </summary>
    public class CommandTagWriterDAOMSSQL : CommandTagWriterDAOSQL
    {
        public CommandTagWriterDAOMSSQL() : base()
        {}
    }

    /// <summary>
    /// Class that represents a CommandTag DAO writer for SQL.
    /// </summary>
    public class CommandTagWriterDAOSQL : TagWriterDAOSQL
    {
        public const string TAG_COMMANDS_TABLE = "tag_commands";
        public const string TAG_COMMANDS_COMMAND_ID_COLUMN = "gate_command_id";

        public CommandTagWriterDAOSQL() : base()
        {}

        /// <summary>
        /// Commands are linked to a tag through tag_commands, using the gate_command_id column.
        /// </summary>
        protected override string ChildTableName
        {
            get { return TAG_COMMANDS_TABLE; }
        }

        protected override string ChildObjectIDColumn
        {
            get { return TAG_COMMANDS_COMMAND_ID_COLUMN; }
        }

        protected override Type TagType
        {
            get { return typeof(CommandTag); }
        }

        /// <summary>
        /// The same list as ChildObjectIDs, so changes made through it are written to tag_commands.
        /// </summary>
        public List<int> CommandIDs
        {
            get { return this.ChildObjectIDs; }
        }
    }
}

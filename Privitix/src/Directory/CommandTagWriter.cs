/*
 * Writes command tags through a DAO that SetDAO takes from the directory DAO factory. The writer
 * exposes the stored command IDs and can build a CommandTag snapshot from its current fields.
 */
using System.Collections.Generic;
using Privitix.Directory.DAO;
using Privitix.Directory;
using Privitix.DAO;

namespace Privitix.Directory
{
    public class CommandTagWriter : TagWriter, Scripting.IScriptAppReferable
    {
        public CommandTagWriter() 
            : base()
        {
        }

        protected override void SetDAO()
        {
            this.SetDaoObject(DirDAOFactory.GetDAOFactory().GetCommandTagWriterDAO());
        }

        public virtual List<int> CommandIDs
        {
            get
            {
                return DAO.CommandIDs;
            }
        }

        internal virtual CommandTagWriterDAOSQL DAO
        {
            get
            {
                return (CommandTagWriterDAOSQL)DaoBaseObject;
            }
        }

        public CommandTag CommandTag
        {
            get
            {
                // Each read builds a new CommandTag. Its constructor copies the command IDs, so
                // the returned tag does not follow later changes to this writer.
                return new CommandTag(ID, Name, Description, ApplicationID, CommandIDs);
            }
        }

        #region IScriptAppReferable Members

        public string FriendlyTypeName
        {
            get 
            {
                return "Command Tag";
            }
        }

        #endregion
    }
}

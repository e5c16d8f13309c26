/*
 * Reads command tags through a DAO obtained from the directory DAO factory, either by application
 * or by command and application. The constructor stores that DAO in DaoBaseObject, and the DAO
 * property casts it back to CommandTagReaderDAOSQL; if the factory returns any other type, each
 * query throws an InvalidCastException.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory.DAO;
using Privitix.Directory;
using Privitix.DAO;


namespace Privitix.Directory
{
    public class CommandTagReader : BOReaderBase, IBORepresentationReader
    {

        public CommandTagReader()
        {
            this.DaoBaseObject = DirDAOFactory.GetDAOFactory().GetCommandTagReaderDAO();
        }

        public IEnumerable<CommandTag> GetByApplication(int iApplicationID)
        {
            return DAO.GetByApplication(iApplicationID);
        }
        
        public IEnumerable<CommandTag> GetByCommandAndApplication(int iCommandID, int iApplicationID)
        {
            return DAO.GetByCommandAndApplication(iCommandID, iApplicationID);
        }

        protected virtual CommandTagReaderDAOSQL DAO
        {
            get
            {
                return (CommandTagReaderDAOSQL)DaoBaseObject;
            }
        }


        #region IBORepresentationReader Members

        /// <summary>
        /// The explicit interface version re-yields each CommandTag as an IBORepresentation.
        /// Because it is an iterator, the query runs only when the result is enumerated, not when
        /// this method is called.
        /// </summary>
        IEnumerable<IBORepresentation> IBORepresentationReader.GetByApplication(int iApplicationID)
        {
            foreach (var result in DAO.GetByApplication(iApplicationID))
            {
                yield return result;
            }
        }

        public Type RepresentingBOType
        {
            get 
            {
                return typeof(CommandTagWriter); 
            }
        }

        #endregion
    }
}

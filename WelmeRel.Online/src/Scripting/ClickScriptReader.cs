/*
 * Reads the click scripts of an application by forwarding to a ClickScriptReaderDAOSQL that the
 * constructor creates.
 */
using Privitix.DAO;
using WelmeRel.Online.Scripting.DAO;
using System.Collections.Generic;

namespace WelmeRel.Online.Scripting
{
    public class ClickScriptReader : BOReaderBase
    {
        #region Construct
        public ClickScriptReader() {
            DaoBaseObject = new ClickScriptReaderDAOSQL();
        }
        #endregion

        /// <summary>
        /// Casts the base class's DAO back to its concrete type; the cast throws if DaoBaseObject
        /// holds another type.
        /// </summary>
        ClickScriptReaderDAOSQL m_DAO {
            get { return (ClickScriptReaderDAOSQL)this.DaoBaseObject; }
        }

        public virtual IEnumerable<ClickScriptBag> GetByApplication(int iApplicationID)
        {
            return m_DAO.GetByApplication(iApplicationID);
        }
    }
}

/*
 * Reads template command steps and step counts through the data-access object for template
 * commands, by command ID, by name and protocol, or by step ID. The constructor installs that DAO
 * from the application's DAO factory, and each method forwards its arguments unchanged.
 */
using System;

using System.Collections.Generic;
using Privitix.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Command.Template.DAO;

namespace WelmeRel.Online.Command.Template {
    public class TemplateCmdReader : BOReaderBase {
        public TemplateCmdReader() {
            DaoBaseObject = GateDAOFactory.GetDAOFactory().GetTemplateCmdReaderDAO();
        }

        public IEnumerable<TemplateCmdStepBag> GetSteps(Int32 iGateCommandID) {
            return this.m_DAO.GetSteps(iGateCommandID);
        }

        public IEnumerable<TemplateCmdStepBag> GetSteps(String strCommandName, String strProtocol) {
            return this.m_DAO.GetSteps(strCommandName, strProtocol);
        }

        public Int32 GetStepCount(String strProtocol, String strCommandName) {
            return this.m_DAO.GetStepCount(strProtocol, strCommandName);
        }

        public Int32 GetStepCount(Int32 iGateCommandID) {
            return this.m_DAO.GetStepCount(iGateCommandID);
        }

        public TemplateCmdStepBag GetStepByID(Int32 iStepID) {
            return this.m_DAO.GetStepByID(iStepID);
        }

        /// <summary>
        /// Casts the base class's generic DAO object to the template reader DAO that the
        /// constructor assigned.
        /// </summary>
        TemplateCmdReaderDAO m_DAO {
            get { return (TemplateCmdReaderDAO)DaoBaseObject; }
        }
    }
}

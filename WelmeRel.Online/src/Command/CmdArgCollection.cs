/*
 * Wraps the command-argument DAO so that the stored sentences of one queue item can be read as a
 * lazily produced sequence.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Nmea;
using WelmeRel.Online.Command.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Command
{
	public class CmdArgCollection:BOList
	{
		public CmdArgCollection()
		{
			this.SetDaoObject(GateDAOFactory.GetDAOFactory().GetCmdArgDAO());
		}

        public IEnumerable<Sentence> LoadByCmdQueueItemID(long iCmdQueueItemID)
        {
            // Because the method uses yield, this load runs only when enumeration starts, and it
            // runs again on every new enumeration.
            DAO.LoadByCmdQueueItemID(iCmdQueueItemID);

            for (int i = 0; i < DAO.Count; i++)
            {
                yield return DAO.GetSentence(i);
            }
        }

        /// <summary>
        /// The cast throws if the underlying DAO list is not a CmdArgDAOSQL.
        /// </summary>
        new public CmdArgDAOSQL DAO
        {
            get { return (CmdArgDAOSQL)base.DAOList; }    
        }

        protected override Type GetItemType()
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}

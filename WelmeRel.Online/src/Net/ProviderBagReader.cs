/*
 * Read-only facade over provider bag storage: every method gets a fresh ProviderBagReaderDAO from
 * GateDAOFactory on each call and passes its argument straight through, adding no caching, checks
 * or state of its own. Lookups cover a type, an instance ID, the minimum and maximum execution
 * order, and the neighbouring chain entry for a given order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;

using Privitix;
using Privitix.DAO;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Net.DAO;

namespace WelmeRel.Online.Net
{
	public class ProviderBagReader : BOReaderBase
	{
		public IEnumerable<ProviderBag> GetByType(Type oType)
		{
			ProviderBagReaderDAO oDAO = GateDAOFactory.GetDAOFactory().GetProviderBagReaderDAO();
			return oDAO.GetByType (oType);

		}

        public ProviderBag GetByInstanceID(int iInstanceID)
        {
            ProviderBag oProviderBag = null;

            ProviderBagReaderDAO oDAO = GateDAOFactory.GetDAOFactory().GetProviderBagReaderDAO();
            oProviderBag = oDAO.GetByInstanceID (iInstanceID);

            return oProviderBag;
        }

		public int GetProviderMaxExecOrder()
		{
			ProviderBagReaderDAO oDAO = GateDAOFactory.GetDAOFactory().GetProviderBagReaderDAO();
			return oDAO.GetProviderMaxExecOrder();
		}

		/// <summary>
		/// Unlike the maximum, the minimum is nullable, so callers must handle a null result from
		/// the DAO.
		/// </summary>
		public int? GetProviderMinExecOrder()
		{
			ProviderBagReaderDAO oDAO = GateDAOFactory.GetDAOFactory().GetProviderBagReaderDAO();
			return oDAO.GetProviderMinExecOrder();
		}

		/// <summary>
		/// The DAO decides which bag follows the given execution order.
		/// </summary>
		public ProviderBag GetNextChain (int iExecutionOrder)
		{
			ProviderBagReaderDAO oDAO = GateDAOFactory.GetDAOFactory().GetProviderBagReaderDAO();
			return oDAO.GetNextChain (iExecutionOrder);
		}

		public ProviderBag GetPreviousChain (int iExecutionOrder)
		{
			ProviderBagReaderDAO oDAO = GateDAOFactory.GetDAOFactory().GetProviderBagReaderDAO();
			return oDAO.GetPreviousChain (iExecutionOrder);
		}



	}
}

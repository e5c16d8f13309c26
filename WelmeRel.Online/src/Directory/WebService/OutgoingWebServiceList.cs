/*
 * Loads the outgoing web-service records that share a namespace through the list DAO, and tells
 * the BOList base that its items are OutgoingWebService objects.
 */
using System;
using Privitix.DAO;
using WelmeRel.Online.Directory.WebService.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Directory.WebService
{
    public class OutgoingWebServiceList : BOList
    {
        public OutgoingWebServiceList()
        {
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetOutgoingWebServiceListDAO());
        }

        public void LoadByNamespace(string strNamespace)
        {
            m_DAO.LoadByNamespace(strNamespace);
        }

        private OutgoingWebServiceListDAOSQL m_DAO
        {
            get { return (OutgoingWebServiceListDAOSQL)this.DaoBaseObject; }
        }

        protected override Type GetItemType()
        {
            return typeof(OutgoingWebService);
        }
    }
}

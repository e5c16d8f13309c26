/*
 * Reads event expression evaluators through a SQL DAO obtained from the DAO factory. Most methods
 * pass straight through to that DAO, and the overloads without a flag exclude hidden evaluators.
 * The per-user query loads an application's evaluators and filters them lazily, either by the
 * user's tags or by a privilege check on the current session. The explicit IBORepresentationReader
 * method exposes only the role-matched evaluators as representations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Privitix.DAO;
using Privitix.Directory;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.DAO;
using Privitix;

namespace WelmeRel.Online.Event
{
    public class EventExpressionEvaluatorReader : BOReaderBase,IBORepresentationReader
    {

        public EventExpressionEvaluatorReader()
        {
            // The DAO property later casts this field to EventExpressionEvaluatorReaderDAOSQL, so
            // the factory must return an object of that type.
            this.DaoBaseObject = GateDAOFactory.GetDAOFactory().GetEventExpressionEvaluatorReaderDAO() as DAOReaderBase;
        }

        
        public EventExpressionEvaluator GetById(int iEventExpressionEvaluatorId)
        {
            return GetById(iEventExpressionEvaluatorId, false);
        }
        
        public EventExpressionEvaluator GetById(int iEventExpressionEvaluatorId,bool bIncludeHidden)
        {
            return this.DAO.GetById(iEventExpressionEvaluatorId,bIncludeHidden);
        }

        public IEnumerable<EventExpressionEvaluator> GetByApplication(int iApplicationID)
        {
            return this.DAO.GetByApplication(iApplicationID,false);
        }

        public IEnumerable<EventExpressionEvaluator> GetByApplication(int iApplicationID, bool bIncludeHidden)
        {
            return this.DAO.GetByApplication(iApplicationID, bIncludeHidden);
        }

        /// <summary>
        /// iUserID is used only for the tag match; the role match checks the current session
        /// instead.
        /// </summary>
        public IEnumerable<EventExpressionEvaluator> GetByUserAndApplication(int iUserID, int iApplicationID,bool bIncludeHidden)
        {
            return m_filterByUser(this.DAO.GetByApplication(iApplicationID, bIncludeHidden), iUserID, iApplicationID);
        }

        public IEnumerable<EventExpressionEvaluator> GetByUserAndApplication(int iUserID, int iApplicationID)
        {
           return GetByUserAndApplication(iUserID,iApplicationID,false);
        }

        /// <summary>
        /// The user's tag IDs are loaded once, when enumeration first starts, before any rule is
        /// examined. A tag-matched rule with no tags is yielded for every user. Otherwise it is
        /// yielded once if any of the user's tags is in TagIDs, and the break prevents duplicates.
        /// For example, TagIDs {3,7} with user tags {5,7} matches on 7 and yields the rule a single
        /// time. Rules with any other match method are dropped.
        /// </summary>
        private IEnumerable<EventExpressionEvaluator> m_filterByUser(IEnumerable<EventExpressionEvaluator> rules, int iUserID, int iApplicationID)
        {
            UserTagReader objeUserTagReader = new UserTagReader();
            List<int> lstUserTagIDs = new List<int>();
            foreach (UserTag objUserTag in objeUserTagReader.GetByUserAndApplication(iUserID, iApplicationID))
            {
                lstUserTagIDs.Add(objUserTag.ID);
            }

            foreach (EventExpressionEvaluator obj in rules)
            {
                switch (obj.UserMatchMethod)
                {
                    case UserMatchMethod.Tags:
                        if (obj.TagIDs.Count == 0)
                        {
                            yield return obj;
                            continue;
                        }

                        foreach (int iID in lstUserTagIDs)
                        {
                            if (obj.TagIDs.Contains(iID))
                            {
                                yield return obj;
                                break;
                            }
                        }
                        break;
                    case UserMatchMethod.Roles:
                        // The privilege "_UseRoleBasedEventRule" is checked against the
                        // evaluator's own ID, so the result depends on whoever owns the current
                        // session.
                        if (Session.CurrentSession.CheckApplicationPrivilege("_UseRoleBasedEventRule", obj.ID))
                        {
                            yield return obj;
                            continue;
                        }
                        break;
                    default:
                        break;
                }
            }

        }

        public IEnumerable<EventExpressionEvaluatorBag> GetByApplicationWithPresenterValues(int iApplicationID)
        {
            return this.DAO.GetByApplicationWithPresenterValues(iApplicationID);
        }

        public EventExpressionEvaluatorBag GetByIDWithPresenterValues(int iEventExpressionEvaluatorID)
        {
            return this.DAO.GetByIDWithPresenterValues(iEventExpressionEvaluatorID);
        }

        public int GetApplicationByEvaluatorCondition(int iEvaluatorConditionID) 
        {
            return this.DAO.GetApplicationByEvaluatorCondition(iEvaluatorConditionID);
        }

        public IEnumerable<int> GetRuleIdOfActiveEvents(int iApplicationID, int iUserID)
        {
            return this.DAO.GetRuleIdOfActiveEvents(iApplicationID, iUserID);
        }

        internal IEnumerable<int> GetRuleIdOfDeleted()
        {
            return this.DAO.GetRuleIdOfDeleted();
        }

        #region IBORepresentationReader Members

        /// <summary>
        /// Hidden evaluators are excluded, and only those with UserMatchMethod.Roles are wrapped;
        /// tag-matched evaluators never appear here.
        /// </summary>
        IEnumerable<IBORepresentation> IBORepresentationReader.GetByApplication(int iApplicationID)
        {
            foreach (EventExpressionEvaluator eventExpressionEvaluator in GetByApplication(iApplicationID,false))
            {
                if (eventExpressionEvaluator.UserMatchMethod == UserMatchMethod.Roles)
                {
                    yield return new EventExpressionEvaluatorRepresentation(eventExpressionEvaluator);
                }
            }
        }

        #endregion


        /// <summary>
        /// Being virtual, a derived reader can override this to supply its own DAO instead of
        /// casting DaoBaseObject.
        /// </summary>
        protected virtual EventExpressionEvaluatorReaderDAOSQL DAO
        {
            get { return (EventExpressionEvaluatorReaderDAOSQL)this.DaoBaseObject; }
        }

    }
}

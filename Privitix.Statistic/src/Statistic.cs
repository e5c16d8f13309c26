/*
 * Business objects over the statistic DAOs. Statistic passes pushes to whatever DAO was set
 * through SetDaoObject. UsageStatistic gets its DAO from the configured factory when constructed,
 * passes session loading on, and turns each DAO row triple into a KeyValuePair of name and
 * StatisticValue.
 */
using System;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Statistic.DAO;



namespace Privitix.Statistic
{
    public abstract class Statistic : BOList
    {

        public void PushValue(string strKeyName, object objValue)
        {
            // m_DAO casts DaoBaseObject, so this throws if no DAO was set or the DAO is not a
            // StatisticDAOSQL.
            m_DAO.PushValue(strKeyName, objValue);
        }


        #region Implementation of Base (DAO)


        public override void Update()
        {
            base.Update();
        }
        #endregion

        #region Implementation of Base (BOList)

        protected override Type GetItemType()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        private StatisticDAOSQL m_DAO
        {
            get { return (StatisticDAOSQL)DaoBaseObject; }
        }
    }

    public struct StatisticValue
    {
        public Type ValueType;
        public Object Value;

        public StatisticValue(Type tValueType, object objValue)
        {
            ValueType = tValueType;
            Value = objValue;
        }
    }
    public class UsageStatistic : Statistic
    {
        public UsageStatistic()
        {
            // If DatabaseType names neither database, the factory is null and this line throws
            // NullReferenceException.
            SetDaoObject(StatisticDAOFactory.GetDAOFactory().GetUsageStatisticDAO());
        }
        #region Overrides of Base (BOList)
        /// <summary>
        /// Returns KeyValue pair with keyvalue as value and string as keyname
        /// </summary>
        public override object this[int index]
        {
            get
            {
                // The DAO returns a name, a Type and a parsed value in that order; the casts here
                // rely on that order.
                object[] obj = ((object[])m_DAO[index]);
                KeyValuePair<string, StatisticValue> kv = new KeyValuePair<string, StatisticValue>((string)obj[0],
                    new StatisticValue((Type)obj[1], obj[2]));
                return kv;
            }
            // The DAO's setter throws NotSupportedException, so assigning through this indexer
            // always fails.
            set  { m_DAO[index] = value; }
        }


        #endregion


        /// <summary>
        /// Must be called before pushes that belong to a real session, or they are recorded under
        /// session 0.
        /// </summary>
        public void LoadBySession(int iSessionId)
        {
            m_DAO.LoadBySession(iSessionId);
        }

        /// <summary>
        /// This private property is separate from the one in Statistic, so inside UsageStatistic
        /// m_DAO has the more specific type that LoadBySession needs.
        /// </summary>
        private UsageStatisticDAOSQL m_DAO
        {
            get { return (UsageStatisticDAOSQL)DaoBaseObject; }
        }
    }
    public struct UsageStatisticValue
    {
        public int SessionId;
        public Type ValueType;
        public string KeyName;
        public Object Value;

        public UsageStatisticValue(int iSessionId, Type tValueType, string strKeyName, object objValue)
        {
            SessionId = iSessionId;
            ValueType = tValueType;
            KeyName = strKeyName;
            Value = objValue;
        }
    }
}

/*
 * Adds the usage_statistic link table, which ties a session and a key to one data row, and relates
 * it to the data and key tables. LoadBySession chooses the current session and fills all three
 * tables. The base PushValue then calls SetValue here, which adds to an existing value or creates
 * a link row. The indexer walks link rows and returns name, type and parsed value for each.
 */
using System;
using System.Data;


using Privitix.DAO;


namespace Privitix.Statistic.DAO
{
    public abstract class UsageStatisticDAOSQL : StatisticDAOSQL
    {
        private const string m_strLinkTableName = "usage_statistic";
        /// <summary>
        /// Pushes made before LoadBySession is called go to session 0.
        /// </summary>
        private int m_iSessionId = 0;

        public UsageStatisticDAOSQL()
        {
            AddTable(m_strLinkTableName);

            // The composite key allows each key at most once per session, which lets SetValue find
            // the link row with a single Rows.Find.
            DataSet.Tables[m_strLinkTableName].PrimaryKey = new DataColumn[] 
            { 
                DataSet.Tables[m_strLinkTableName].Columns["session_id"],
                DataSet.Tables[m_strLinkTableName].Columns["key_id"], 
            };


            // By default these relations also add foreign key constraints, so a link row can only
            // be added after its data and key rows exist in the DataSet.
            DataChildRel = new DataRelation("usage_data",
                DataSet.Tables[m_strDataTableName].Columns["data_id"],
                DataSet.Tables[m_strLinkTableName].Columns["data_id"]);
            DataSet.Relations.Add(DataChildRel);

            KeyChildRel = new DataRelation("usage_key",
                DataSet.Tables[m_strKeyTableName].Columns["key_id"],
                DataSet.Tables[m_strLinkTableName].Columns["key_id"]);
            DataSet.Relations.Add(KeyChildRel);

        }
        #region Overrides of Base (BOList)
        /// <summary>
        /// Returns KeyValue pair with keyvalue as value and string as keyname
        /// </summary>
        public override object this[int index]
        {
            get
            {
                // The index counts link rows in table order, which matches the range given by
                // Count.
                DataRow drLink = DataSet.Tables[m_strLinkTableName].Rows[index];

                DataRow drDataChild = drLink.GetParentRow(DataChildRel);
                DataRow drKeyChild = drLink.GetParentRow(KeyChildRel);

                Type type = Type.GetType(GetString("type", drKeyChild));

                string val = GetString("value", drDataChild);
                object objValue = ResolveValue(val, type);

                string strName = GetString("name", drKeyChild);

                // UsageStatistic's indexer unpacks this array by position: name, then Type, then
                // value.
                object[] obj = {strName, type, objValue};

                return obj;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Counts the link rows the indexer reads, not the keys of every session.
        /// </summary>
        public override int Count
        {
            get { return DataSet.Tables[m_strLinkTableName].Rows.Count; }
        }

        #endregion

        protected override void SetValue(int iKeyId, int iDataId, object value, Type valueType)
        {
            // The order of these values must match the primary key order, session_id then key_id.
            object[] keyValues = { m_iSessionId, iKeyId };

            DataRow dataRow = DataSet.Tables[m_strLinkTableName].Rows.Find(keyValues);

            if (dataRow != null)
            {
                // Update data statistics
                DataRow dd = dataRow.GetParentRow(DataChildRel);
                // Int32 values add up: a stored "5" plus a pushed 3 becomes "8". The (int) cast
                // throws if the pushed object is not a boxed int, such as a long. Strings replace
                // the stored text, and other types leave it unchanged.
                if (valueType.Equals(typeof(Int32)))
                {
                    string strOld = GetString("value", dd);
                    int iNew = Int32.Parse(strOld);
                    iNew += (int)value;
                    SetString(dd, "value", iNew.ToString());
                }
                else if (valueType.Equals(typeof(string)))
                {
                    SetString(dd, "value", value.ToString());
                }
            }
            else
            {
                // On the first push for a key in this session, the link points to the data row
                // that PushValue just created, so that value is stored as is without adding.
                DataRow row = DataSet.Tables[m_strLinkTableName].NewRow();

                row["data_id"] = iDataId;
                row["key_id"] = iKeyId;
                row["session_id"] = m_iSessionId;

                DataSet.Tables[m_strLinkTableName].Rows.Add(row);
            }
        }


        /// <summary>
        /// Sets the session used by later pushes, drops the link rows of a session loaded before, then
        /// loads its data rows, all keys, and its link rows. Parents are filled before link rows so
        /// the relations find them.
        /// </summary>
        public virtual void LoadBySession(int iSessionId)
        {
            m_iSessionId = iSessionId;
            DataSet.Tables[m_strLinkTableName].Rows.Clear();

            string strSQL;
            // The session id is an int and is concatenated into the SQL text as a number. The join
            // limits the data rows to those linked to this session.
            strSQL = "SELECT sd.* FROM " + m_strDataTableName + " sd " +
                        "INNER JOIN usage_statistic us ON us.data_id = sd.data_id " +
                        " WHERE us.session_id = " + iSessionId;
            Fill(strSQL, m_strDataTableName);

            strSQL = "SELECT * FROM " + m_strKeyTableName;
            Fill(strSQL, m_strKeyTableName);

            // The link rows are filled last, after their data and key parents, so the relation
            // constraints are met.
            strSQL = "SELECT us.* FROM usage_statistic us " +
                        "WHERE us.session_id = " + iSessionId;
            Fill(strSQL, m_strLinkTableName);
        }

        public override void Update()
        {
            base.Update();
        }
    }

    /// <summary>
    /// Adds nothing to the shared SQL behavior. The factory picks this class for the MSSQL setting.
    /// </summary>
    public class UsageStatisticDAOMSSQL : UsageStatisticDAOSQL
    {
        public UsageStatisticDAOMSSQL()
        {
        }
    }

    /// <summary>
    /// Adds nothing to the shared SQL behavior. The factory picks this class for the MySQL setting.
    /// </summary>
    public class UsageStatisticDAOMySQL : UsageStatisticDAOSQL
    {
        public UsageStatisticDAOMySQL()
        {
        }
    }
}

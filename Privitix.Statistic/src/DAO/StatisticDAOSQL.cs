/*
 * Base DAO that keeps statistic keys and their values in two in-memory tables: keys found by name
 * and data rows found by data_id. PushValue adds any missing key or data row under a negative
 * temporary id. It then passes the ids, the value and the key's stored type to SetValue in the
 * subclass, which links or updates the rows. A subclass must assign KeyChildRel and DataChildRel
 * before PushValue runs, because PushValue reads the key's child rows through KeyChildRel.
 */
using System;
using System.Data;
using System.Data.Common;

using Privitix.DAO;
using System.Data.SqlClient;


namespace Privitix.Statistic.DAO
{
    public abstract class StatisticDAOSQL : DAOList
    {
        protected const string m_strDataTableName = "statistic_data";
        protected const string m_strKeyTableName = "statistic_key";


        protected DataRelation DataChildRel = null;
        protected DataRelation KeyChildRel = null;

        
        /// <summary>
        /// Temporary ids count down from -1 and are decremented before use, so new rows get -2, -3
        /// and so on and stay apart from positive database ids.
        /// </summary>
        private int m_iTmpKeyId = -1;
        private int m_iTmpDataId = -1;
        #region Constructor & initialization
        public StatisticDAOSQL()
            : base(m_strKeyTableName)
        {
            AddTable(m_strDataTableName);

            DataSet.Tables[m_strKeyTableName].PrimaryKey = new DataColumn[] 
            { 
                DataSet.Tables[m_strKeyTableName].Columns["name"] 
            };

            DataSet.Tables[m_strDataTableName].PrimaryKey = new DataColumn[] 
            { 
                DataSet.Tables[m_strDataTableName].Columns["data_id"]
            };
        }
        #endregion

        public virtual void PushValue(string strKeyName, object objValue)
        {
            DataRow dr = DataSet.Tables[m_strKeyTableName].Rows.Find(strKeyName);
            DataRow drd = null;

            if (dr == null)
            {
                m_iTmpKeyId--;
                dr = DataSet.Tables[m_strKeyTableName].NewRow();

                SetInteger(dr, "key_id", m_iTmpKeyId);
                SetString(dr, "name", strKeyName);
                // Stores the runtime type name, e.g. "System.Int32", which is later given to
                // Type.GetType to choose how values are parsed.
                SetString(dr, "type", objValue.GetType().ToString());
                DataSet.Tables[m_strKeyTableName].Rows.Add(dr);
            }

            // A data row is made only for a key that has no link rows yet. Otherwise m_iTmpDataId
            // keeps its last value and is passed on without a matching new row.
            if (dr.GetChildRows(KeyChildRel).Length == 0)
            {
                m_iTmpDataId--;
                drd = DataSet.Tables[m_strDataTableName].NewRow();

                SetInteger(drd, "data_id", m_iTmpDataId);
                SetString(drd, "value", objValue.ToString());
                DataSet.Tables[m_strDataTableName].Rows.Add(drd);
            }

            int iKeyId = GetInteger("key_id", dr);
            string strType = GetString("type", dr);
            // The type is taken from the stored key row, so the type of the first push for a name
            // governs every later push for that name.
            Type type = Type.GetType(strType);

            SetValue(iKeyId, m_iTmpDataId, objValue, type);
        }


        /// <summary>
        /// Only Int32 is converted back from text: "42" with Int32 gives 42, any other type returns
        /// the string unchanged, and non-numeric text with Int32 makes Int32.Parse throw.
        /// </summary>
        protected object ResolveValue(string objValue, Type valueType)
        {
            object objRetVal = null;
            if (valueType.Equals(typeof(Int32)))
            {
                objRetVal = Int32.Parse(objValue.ToString());
            }
            else
            {
                objRetVal = objValue;
            }

            return objRetVal;
        }

        #region Implementation of Databases
        protected abstract void SetValue(int iKeyId, int iDataId, object value, Type valueType);

        /// <summary>
        /// Insert events from other tables, such as a link table, are not passed to the base
        /// handler.
        /// </summary>
        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            string strTableName = e.Row.Table.TableName;
            if (strTableName == m_strDataTableName || strTableName == m_strKeyTableName)
                base.OnRowInserted(e);
        }
        #endregion
        
        #region Implementation of Base (BOList)
        protected override Type GetItemType()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        #endregion
    }
}

/*
 * Loads accumulator objects from the database. Each query joins accumulator through
 * accumulator_type to loadable_type, and the shared private Get turns every row into a
 * LoadableType and instantiates it through TypeManager. The public query methods store their SQL
 * in m_strSQL, which GetSqlCommand returns, and three of them can leave out rows flagged deleted.
 * GetFieldInfo instead pairs each accumulator with the message field of its type.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using Privitix.DAO;
using Privitix.Reflection;

namespace WelmeRel.Online.Accumulator.DAO
{
    public class AccumulatorReaderDAOSQL : DAOReaderBase
    {
        /// <summary>
        /// GetAll, GetByUserID, GetID and GetByAccumulatorType set this when called but read rows
        /// lazily, so enumerate each sequence before calling the next query method on the same
        /// instance.
        /// </summary>
        private string m_strSQL;

        public IEnumerable<Accumulator> GetAll(bool bIncludeDeleted)
        {
            // GetAll has no other condition, so its deleted filter needs its own WHERE, whereas
            // the other methods append theirs with AND.
            string strDeletedWhere = (bIncludeDeleted) ? "" : "WHERE a.deleted=0";

            m_strSQL = @"SELECT a.accumulator_id, lt.assembly_name, lt.type_name, lt.type_id FROM (accumulator a JOIN accumulator_type at ON a.accumulator_type_id = at.accumulator_type_id) " +
" JOIN loadable_type lt ON at.type_id = lt.type_id " + strDeletedWhere;

            return Get();
        }

        public IEnumerable<Accumulator> GetByUserID(int iUserID, bool bIncludeDeleted)
        {
            string strDeletedWhere = (bIncludeDeleted) ? "" : "AND a.deleted=0";

            m_strSQL = @"SELECT a.accumulator_id, lt.assembly_name, lt.type_name, lt.type_id FROM (accumulator a JOIN accumulator_type at ON a.accumulator_type_id = at.accumulator_type_id) " +
" JOIN loadable_type lt ON at.type_id = lt.type_id WHERE a.user_id = " +
                        iUserID + " " + strDeletedWhere;

            return Get();
        }

        public IEnumerable<Accumulator> GetID(int iID)
        {
            m_strSQL = @"SELECT a.accumulator_id, lt.assembly_name, lt.type_name, lt.type_id FROM (accumulator a JOIN accumulator_type at ON a.accumulator_type_id = at.accumulator_type_id) " +
" JOIN loadable_type lt ON at.type_id = lt.type_id WHERE a.accumulator_id = " + iID;

            return Get();
        }

        public IEnumerable<AccumulatorFieldInfo> GetFieldInfo(int iUserID, IEnumerable<int> iAppIDs)
        {
            // Unlike the other queries, this method is itself an iterator, so m_strSQL is only
            // assigned when enumeration begins. The application IDs become an IN list, so types of
            // any listed application match.
            m_strSQL = "SELECT a.accumulator_id, mf.msg_field_id FROM accumulator a JOIN accumulator_type at ON a.accumulator_type_id = at.accumulator_type_id" +
                " JOIN msg_field mf ON mf.msg_field_id = at.msg_field_id WHERE a.user_id = " + iUserID + " AND at.application_id IN " + DAOBase.BuildWhereInSQLString(iAppIDs);

            foreach (IDataReader data in Execute())
            {
                AccumulatorFieldInfo info = new AccumulatorFieldInfo(GetInteger(data, "accumulator_id"), GetInteger(data, "msg_field_id"));

                yield return info;
            }
        }

		public IEnumerable<Accumulator> GetByAccumulatorType(int iAccTypeID, bool bIncludeDeleted)
		{
			string strDeletedWhere = (bIncludeDeleted) ? "" : "AND a.deleted=0";

			m_strSQL = @"SELECT a.accumulator_id, lt.assembly_name, lt.type_name, lt.type_id FROM (accumulator a JOIN accumulator_type at ON a.accumulator_type_id = at.accumulator_type_id) " +
" JOIN loadable_type lt ON at.type_id = lt.type_id WHERE a.accumulator_type_id = " +
						iAccTypeID + " " + strDeletedWhere;

			return Get();
		}

        private IEnumerable<Accumulator> Get()
        {
            Dictionary<string, object> dicProperties;

			System.Data.IDataReader data = null;

            Privitix.Reflection.LoadableType loadableType;
            Accumulator accumulator;

            foreach (IDataReader datum in Execute())
            {
                data = datum;

				dicProperties = new Dictionary<string, object>();

				dicProperties["assembly_name"] = DAOReaderBase.GetString(data, "assembly_name");
				dicProperties["type_name"] = DAOReaderBase.GetString(data, "type_name");
                dicProperties["type_id"] = DAOReaderBase.GetInteger(data, "type_id");
                dicProperties["accumulator_id"] = DAOReaderBase.GetInteger(data, "accumulator_id");

				loadableType = new LoadableType(dicProperties, GetInteger(data, "accumulator_id"));

                // The as cast yields null for a loaded instance that is not an Accumulator, so
                // callers can receive null elements.
                accumulator = TypeManager.Load(loadableType, true) as Accumulator;


                yield return accumulator;
            }

			data = null;
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}

/*
 * Defines SpeedQuery, a SystemQuery that runs its SQL for one application, user and period and
 * returns the result table with those four values written into it as columns. Each instance holds
 * four default columns: ApplicationID, UserID, PeriodStart and PeriodEnd. ExecuteSchema lists
 * these first, followed by the query's own columns minus any that clash with them. The full
 * constructor fills the index list with a default index when none is given. The table name comes
 * from Name and Version through SpeedQueryDataStoreDAO. DBValue is the name, type and value triple
 * used to write the fixed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Privitix.Reflection;
using WelmeRel.Reporting.v3.DAO;
using WelmeRel.Online;
using System.Text.RegularExpressions;
using System.Collections.ObjectModel;

namespace WelmeRel.Reporting.v3
{
    public abstract class SpeedQuery : SystemQuery
    {
        #region Properties

        /// <summary>
        /// Replaced by m_Init in both constructors with the four fixed columns.
        /// </summary>
        private List<DbColumn> m_defaultColumns = new List<DbColumn>();
        private List<Index> m_indexes = new List<Index>();

        public string TableName
        {
            get
            {
                return SpeedQueryDataStoreDAO.GetSafeTableName(Name, Version);
            }
        }

        public ReadOnlyCollection<DbColumn> DefaultColumns
        {
            get
            {
                return m_defaultColumns.AsReadOnly();
            }
        }

        public ReadOnlyCollection<Index> Indexes
        {
            get
            {
                return m_indexes.AsReadOnly();
            }
        }

        #endregion

        #region Constructors

        public SpeedQuery()
        {
            m_Init();
        }

        public SpeedQuery(
            int iID,
            string strName,
            QueryTexts queryText,
            IList<Index> indexes)
            : base(iID, strName, queryText, null, false)
        {
            // The name check runs after the base constructor; an empty name passes because the
            // pattern uses *.
            var regex = new Regex(@"^[a-zA-Z0-9_]*$");
            if(!regex.IsMatch(strName)) throw new ArgumentException("Only english letters, numbers and '_' are allowed in name.");
           
            m_Init();

            // Every query built through this constructor takes an ApplicationID parameter and a
            // period parameter.
            AddParameter(new QueryReportSqlParameter(
                "ApplicationID",
                false,
                typeof(int),
                "Applications",
                "Name",
                "ApplicationID"));

            AddParameter(new PeriodReportSqlParameter());

            // A null list gets one Default index on ApplicationID, UserID and PeriodEnd, in that
            // order and all ascending; a supplied list, even an empty one, is used as given.
            if (indexes == null)
            {
                Index index = new Index("Default");
                index.AddColumn(new IndexColumn("ApplicationID", 0, ColumnDirection.ASC));
                index.AddColumn(new IndexColumn("UserID", 1, ColumnDirection.ASC));
                index.AddColumn(new IndexColumn("PeriodEnd", 2, ColumnDirection.ASC));
                m_indexes.Add(index);
            }
            else
            {
                m_indexes.AddRange(indexes);
            }
        }

        #endregion

        private void m_Init()
        {
            m_defaultColumns = new List<DbColumn>(new DbColumn[] {
                new DbColumn(null, "ApplicationID", typeof(int)),
                new DbColumn(null, "UserID", typeof(int)),
                new DbColumn(null, "PeriodStart", typeof(DateTime)),
                new DbColumn(null, "PeriodEnd", typeof(DateTime))
            });
        }

        /// <summary>
        /// Builds the values used to parse the SQL: application, user, FalseBreak set to false,
        /// MatchEnd period settings and a custom period covering all weekdays. Subclasses can
        /// override it to add parameters.
        /// </summary>
        protected virtual ParameterValues ToParameterValues(
            int iApplicationID,
            DateTime dtPeriodStart,
            DateTime dtPeriodEnd,
            int iUserID)
        {
            ParameterValues result = new ParameterValues();

            result.AddParameter("ApplicationID", new Online.Reporting.GenericReportParameter(iApplicationID));
            result.AddParameter("UserID", new Online.Reporting.GenericReportParameter(iUserID), ParameterValues.TypedParameters.Users);
            result.AddParameter("FalseBreak", new Online.Reporting.GenericReportParameter(false));
            result.AddParameter("PeriodSettings", new Online.Reporting.GenericReportParameter("MatchEnd"));
            result.AddParameter("Period", new WelmeRel.Online.Reporting.CustomPeriodParameter(dtPeriodStart, dtPeriodEnd, Online.Reporting.DaysInWeek.All));

            return result;
        }

        /// <summary>
        /// These four names match the default columns; Process writes each value into every result
        /// row.
        /// </summary>
        protected virtual List<DBValue> ToDBValues(
            int iApplicationID,
            DateTime dtPeriodStart,
            DateTime dtPeriodEnd,
            int iUserID)
        {
            List<DBValue> list = new List<DBValue>();

            list.Add(new DBValue("ApplicationID", typeof(int), iApplicationID));
            list.Add(new DBValue("UserID", typeof(int), iUserID));
            list.Add(new DBValue("PeriodStart", typeof(DateTime), dtPeriodStart));
            list.Add(new DBValue("PeriodEnd", typeof(DateTime), dtPeriodEnd));

            return list;
        }

        /// <summary>
        /// Parses the SQL with the parameter values, runs it under TableName and takes the first
        /// table. For each DBValue it then adds the column if missing and overwrites it in every
        /// row. For example, with application 5 and user 12, every row ends with ApplicationID 5
        /// and UserID 12, even if the query returned other values there. An empty result gets the
        /// columns but no rows.
        /// </summary>
        public DataTable Process(
            int iApplicationID,
            DateTime dtPeriodStart,
            DateTime dtPeriodEnd,
            int iUserID)
        {
            ParameterValues parameters = ToParameterValues(iApplicationID, dtPeriodStart, dtPeriodEnd, iUserID);
            List<DBValue> dbValues = ToDBValues(iApplicationID, dtPeriodStart, dtPeriodEnd, iUserID);

            DataSet ds = ExecuteSql(TableName, ParseSql(parameters));
            DataTable result = ds.Tables[0];

            foreach (DBValue value in dbValues)
            {
                if (!result.Columns.Contains(value.Name))
                {
                    result.Columns.Add(value.Name, value.Type);
                }

                foreach (DataRow row in result.Rows)
                {
                    row[value.Name] = value.Value;
                }
            }

            return result;
        }

        public override void Install(LoadableType loadableType) { }

        public override void Upgrade(LoadableType loadableType) { }

        /// <summary>
        /// Defaults are yielded first. A base column whose name equals a default column, ignoring
        /// case, is skipped, so it is listed once. Because the method is an iterator,
        /// base.ExecuteSchema runs only when the caller enumerates past the defaults.
        /// </summary>
        public override IEnumerable<DbColumn> ExecuteSchema()
        {
            foreach (DbColumn defaultColumn in DefaultColumns)
            {
                yield return defaultColumn;
            }

            foreach (DbColumn column in base.ExecuteSchema())
            {
                bool bIsDefault = false;
                foreach (DbColumn defaultColumn in DefaultColumns)
                {
                    if (String.Compare(column.ColumnName, defaultColumn.ColumnName, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        bIsDefault = true;
                        break;
                    }
                }

                if (!bIsDefault)
                {
                    yield return column;
                }
            }
        }

        public void AddIndex(Index index)
        {
            m_indexes.Add(index);
        }

        /// <summary>
        /// Removes every index whose name matches, ignoring case; no match leaves the list
        /// unchanged.
        /// </summary>
        public void RemoveIndex(string strName)
        {
            m_indexes.RemoveAll(delegate(Index i)
            {
                return String.Compare(strName, i.Name, StringComparison.InvariantCultureIgnoreCase) == 0;
            });
        }

        public void ClearIndexes()
        {
            m_indexes.Clear();
        }
    }


    /// <summary>
    /// Immutable triple; Process adds a column of Type when it is missing and writes Value into
    /// every row.
    /// </summary>
    public class DBValue
    {
        public readonly string Name;
        public readonly Type Type;
        public readonly object Value;

        public DBValue(string name, Type type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }
    }
}

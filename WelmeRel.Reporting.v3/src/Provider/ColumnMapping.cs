/*
 * Holds the columns of a report and gives each one a data store slot from a fixed schema. The
 * constructor groups the schema's DbColumns by DataType into a per-type table of slots marked free
 * (true) or taken (false); Add takes a free slot of the column's OutputType unless the column
 * already names one, and Remove frees it again. Columns sit in an array in order of addition, with
 * Count marking how many are in use, and enumeration walks only that used part. At run time
 * callers Reset, optionally PreEvaluateColumns, call EvaluateColumns for each row and Flush to
 * collect one value per slot.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using NLog;

namespace WelmeRel.Reporting.v3.Provider
{
    public class ColumnMapping : IEnumerable<Column>
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Maps a data type to its slots, each flagged true while free and false once a column
        /// holds it.
        /// </summary>
        private Dictionary<Type, Dictionary<DbColumn, bool>> m_map = null;
        /// <summary>
        /// Sized to the schema length, so the mapping can never hold more columns than the schema
        /// has slots.
        /// </summary>
        private Column[] m_arrColumns = null ;
        
        private int m_iColumnCount = 0;
        private DbColumn[] m_DbSchema = null;
        /// <summary>
        /// Set by EvaluateColumns and cleared by Reset and Flush, so it tells whether rows have
        /// been evaluated since the last flush.
        /// </summary>
        private bool m_bHaveValues = false;
        private bool m_bRequirePrerun = false;


        /// <summary>
        /// Private, so only Clone can create a mapping that starts out already reporting values.
        /// </summary>
        private ColumnMapping(DbColumn[] columns, bool bHasEvaluated)
        {
            if (columns == null)
            {
                throw new ArgumentException("Columns cannot be null");
            }
            m_bHaveValues = bHasEvaluated;
            m_DbSchema = columns;
            m_InitMapping();
        }
       
        public ColumnMapping(DbColumn[] columns) : this(columns, false)
        {
        }

        /// <summary>
        /// Adds a new column
        /// </summary>
        /// <param name="c">Column to add</param>
        public void Add(Column c)
        {
            if (c == null)
            {
                throw new ArgumentException("Column cannot be null");
            }

            // Names must be unique within the mapping, compared with ordinal string equality.
            if (m_IndexOf(c.Name) > -1 )
            {
                //Column name is already used
                throw new InvalidOperationException("Column name '" + c.Name + "' is ambiguous");
            }

           
            // A column whose OutputType has no slot in the schema is rejected before any slot is
            // touched.
            if (!m_map.ContainsKey(c.OutputType))
            {
                throw new NotSupportedException("Columns of type: '" + c.OutputType.ToString() + "' are not supported");
            }

            //If not set get the first available slot
            if (DbColumn.IsEmpty(c.ReportDataStoreSlot))
            {
                c.ReportDataStoreSlot = m_GetNextAvailableSlot(c);
            }


            // Still empty here means every slot of this type is taken, e.g. a schema with three
            // double slots refuses a fourth double column.
            if (DbColumn.IsEmpty(c.ReportDataStoreSlot))
            {
                throw new IndexOutOfRangeException("Max allowed number of columns for type: '" + c.OutputType.ToString() + "' is reached. Max allowed " + m_map[c.OutputType].Count );
            }

            // A preset slot is written into the table as taken; a slot not yet in the type's table
            // is added to it.
            m_map[c.OutputType][c.ReportDataStoreSlot] = false;
            m_arrColumns[m_iColumnCount] = c;
            m_iColumnCount++;

            //Check if Column requires PreRun
            m_bRequirePrerun = m_bRequirePrerun || c.RequiresPrerun;
        }

        /// <summary>
        /// True only when the column names a slot that another, unequal column in the mapping
        /// already uses.
        /// </summary>
        public bool IsSlotOccupied(Column c)
        {
            if (DbColumn.IsEmpty(c.ReportDataStoreSlot)) return false;
            Column existingCol = this.GetColumnInSlot(c.ReportDataStoreSlot.ColumnName);
            return (existingCol != null && !existingCol.Equals(c));
        }

        public void Add(IEnumerable<Column> columns)
        {
            if (columns == null) throw new System.ArgumentNullException("columns", "columns is null.");

            foreach (Column c in columns)
            {
                Add(c);
            }
        }

        /// <summary>
        /// Removes Column from mapping
        /// </summary>
        /// <param name="c">Column</param>
        public void Remove(Column c)
        {
            if (c == null)
            {
                throw new ArgumentException("Column cannot be null");
            }
            int idx = m_IndexOf(c.Name);
            if (idx >= 0)
            {
                Column column = m_arrColumns[idx];
                // The slot is marked free again so a later Add can reuse it.
                m_map[column.OutputType][column.ReportDataStoreSlot] = true;
                m_arrColumns[idx] = null;

                //Shift all greater accordingly
                for (int i = idx; i < m_arrColumns.Length - 1; i++)
                {
                    // Later entries move down by one so the used columns stay packed at the front,
                    // which the indexer and enumeration rely on.
                    m_arrColumns[i] = m_arrColumns[i + 1];
                }
                m_iColumnCount--;
            }
        }
        /// <summary>
        /// Indexer
        /// </summary>
        /// <param name="inx">Column index. Must be between 0 and Count - 1</param>
        /// <returns></returns>
        public Column this[int inx]
        {
            get
            {
               // Reads the array directly, so an index is a position in order of addition after
               // any removals.
               return m_arrColumns [inx];
            }
        }

        public void Clear()
        {
            // Rebuilds the slot table with every slot free and empties the column list; HaveValues
            // and RequirePrerun are left as they are.
            m_InitMapping();
        }

        /// <summary>
        /// Checks if column is already mapped
        /// </summary>
        /// <param name="c">Column</param>
        /// <returns></returns>
        public bool ContainsColumn(Column c)
        {
            bool bRes = false;
            foreach (Column col in this)
            {
                if (col.Equals(c))
                {
                    bRes = true;
                    break;
                }
            }
            return bRes;
        }

        /// <summary>
        /// Returns Column by name
        /// </summary>
        /// <param name="strName"></param>
        public Column GetColumn(string strName)
        {
            Column c = null;
            foreach (Column col in this)
            {
                // String.Compare here uses the current culture, unlike the ordinal check in
                // m_IndexOf.
                if (String.Compare(col.Name, strName ) == 0)
                {
                    c = col;
                    break;
                }
            }
            return c ;
        }

        /// <summary>
        /// Returns column that is mapped in slot
        /// </summary>
        /// <param name="strSlot"></param>
        /// <returns></returns>
        public Column GetColumnInSlot(string strSlot)
        {
            Column c = null;
            foreach (Column col in this)
            {
                // Matches on the slot's column name alone, so slots with the same name in
                // different tables are not told apart.
                if (col.ReportDataStoreSlot.ColumnName == strSlot)
                {
                    c = col;
                    break;
                }
            }
            return c ;
        }

        /// <summary>
        /// Checks if there is an available slot for the column
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        public bool IsSlotAvailable(Column c)
        {
            
            // Looks for a free slot of the column's OutputType without taking it.
            return !DbColumn.IsEmpty(m_GetNextAvailableSlot(c));
        }

        /// <summary>
        /// Resets value state for evaluation and flushing
        /// </summary>
        public void Reset()
        {
            foreach (Column column  in this)
            {
                column.Reset();
            }
            m_bHaveValues = false;
        }
        public void EvaluateColumns(ReportDataProviderContext context , DataFieldResolver fncResolveDataField, List<int> listColumnIndexes)
        {
            context.Statistics.Profile("Columns.Eval()");
            // Null evaluates every column; otherwise only the listed positions are evaluated, in
            // list order, and a position may appear more than once.
            if (listColumnIndexes == null)
            {
                foreach (Column column in this)
                {
                    m_EvalOne(context, fncResolveDataField, column);
                   
                }
            }
            else
            {
                foreach (int index in listColumnIndexes)
                {
                    m_EvalOne(context, fncResolveDataField, this[index]);
                }
            }
            context.Statistics.EndProfile("Columns.Eval()");
            // Set even when some columns failed, because m_EvalOne swallows their exceptions.
            m_bHaveValues = true;
        }

        /// <summary>
        /// A failing column is logged at debug level and skipped, so one bad column does not stop
        /// the others on the same row.
        /// </summary>
        private void m_EvalOne(ReportDataProviderContext context, DataFieldResolver fncResolveDataField, Column c)
        {
            try
            {
                c.Context = context;
                c.Eval(fncResolveDataField);
            }
            catch (Exception e)
            {
                m_nlog.DebugException(e.GetType().ToString(), e);
                m_nlog.Debug("Could not evaluate Column {0}. Message: {1}", c, e.Message);
            }
        }

        public bool PreEvaluateColumns(ReportDataProviderContext context, DataFieldResolver fncResolveDataField )
        {
            bool bBreakNeeded = false;
            foreach (Column column in this)
            {
                // Only prerun columns get the context and are asked; a single true result makes
                // the whole call true.
                if (column.RequiresPrerun)
                {
                    column.Context = context;
                    bBreakNeeded |= column.PreEval(fncResolveDataField);
                }
            }
            return bBreakNeeded;
            }


        
        /// <summary>
        /// Flush ReportDataStoreSlot values in a mapping. 
        /// Prepare mapping for next evaluation
        /// </summary>
        /// <returns>ReportDataStoreSlot and values mapping</returns>
        public virtual Dictionary<DbColumn, object> Flush(ReportDataProviderContext ctx)
        {
            Dictionary<DbColumn, object> result = new Dictionary<DbColumn, object>();
           
            foreach (Column column in this)
            {
                // A column that never received a context, e.g. one never evaluated, uses the
                // caller's ctx so its profiling calls still work.
                column.Context = column.Context ?? ctx;
                column.Context.Statistics.Profile("Column[" + column.Name + "].Flush()");
                // Results are keyed by slot, each filled by that column's own Flush.
                result[column.ReportDataStoreSlot] = column.Flush();
                column.Context.Statistics.EndProfile("Column[" + column.Name + "].Flush()");
            }
            
            m_bHaveValues = false;
            return result;
        }

        public virtual void SaveState(State state, string strCategory)
        {
            


            foreach (Column  column in this)
            {
                
                object o = column.SaveState();
                if (o != null)
                {
                    // State is stored under the column's ID in the given category, so columns need
                    // distinct IDs for their states to stay apart.
                    state[column.ID.ToString(), strCategory] = o;
                }
            }
            state["hasEval", strCategory] = m_bHaveValues;
            
        }

        public virtual void RestoreState(State state, string strCategory)
        {
           
            foreach (Column column in this)
            {
                // A column with no stored entry keeps its current state.
                object o = state[column.ID.ToString(), strCategory];
                if (o != null)
                {
                   column.RestoreState(o);
                }
            }
            // Convert.ToBoolean turns a null entry into false.
            m_bHaveValues = Convert.ToBoolean(state["hasEval", strCategory]);

        }





        #region Public Members

        /// <summary>
        /// Returns array of available columns in this mapping.
        /// </summary>
        public DbColumn[] DbColumns
        {
            get
            {
                return m_DbSchema ;
            }
        }

        public int Count
        {
            get {
                return m_iColumnCount;
            }
        }

        public bool HaveValues
        {
            get { 
                return m_bHaveValues; 
            }
            set {
                m_bHaveValues = value;
            }
        }

        public bool RequirePrerun
            {
            get { 
                return m_bRequirePrerun ;
                }
            }

        #endregion

        #region Private Members


        private int m_IndexOf(string strName)
        {
            for (int i = 0; i < m_iColumnCount ; i++)
            {
                if (m_arrColumns [i].Name == strName)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Returns the first free slot found in the type's table, or a new empty DbColumn when none
        /// is free or the type has no slots.
        /// </summary>
        private DbColumn m_GetNextAvailableSlot(Column c)
        {
            DbColumn datacolumn ;
            datacolumn = new DbColumn();
            
            if (m_map.ContainsKey(c.OutputType))
            {
                foreach (KeyValuePair<DbColumn, bool> mapping in m_map[c.OutputType])
                {
                    if (mapping.Value)
                    {
                        datacolumn = mapping.Key;
                        break;
                    }
                }
            }
            return datacolumn;

        }

        private void m_InitMapping()
        {
            m_map = new Dictionary<Type, Dictionary<DbColumn, bool>>();
            // Slots are grouped by their DataType; a DbColumn listed twice in the schema ends up
            // as one entry.
            foreach (DbColumn datacol in m_DbSchema)
            {
                if (!m_map.ContainsKey(datacol.DataType))
                {
                    m_map[datacol.DataType] = new Dictionary<DbColumn, bool>();
                }
                //all columns are available at the beginning
                m_map[datacol.DataType][datacol] = true;
            }
            m_arrColumns = new Column[m_DbSchema.Length];
            m_iColumnCount = 0;

           
        }
        #endregion
        

        #region IEnumerable<Column> Members

        public IEnumerator<Column> GetEnumerator()
        {
            for (int i = 0; i < m_iColumnCount; i++)
            {
                yield return m_arrColumns[i];
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            for (int i = 0; i < m_iColumnCount; i++)
            {
                yield return m_arrColumns[i];
            }
        }

        #endregion

        /// <summary>
        /// Create a copy of this mapping. 
        /// </summary>
        /// <param name="bKeepState">Should the columns inside this new mapping have persistant state from this mapping. Setting it to false
        /// will give unpredictable results when evalutating mapping after cloning</param>
        /// <returns></returns>
        public ColumnMapping Clone(bool bKeepState)
        {
            // Without bKeepState the new mapping starts with HaveValues false.
            ColumnMapping mapping = new ColumnMapping(this.DbColumns, bKeepState ? this.m_bHaveValues : false);
            foreach (Column column in this)
            {
                // Each cloned column goes through Add and keeps the slot the original had instead
                // of being given a new one.
                mapping.Add(column.Clone(bKeepState));
            }
            return mapping;
        }
    }
}

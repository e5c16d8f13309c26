/*
 * Copies every row of an open IDataReader into memory at construction, then serves those rows
 * through the IDataReader interface after the source has been closed. The constructor records each
 * column's name, type and data type name. It also builds name-to-ordinal lookups, copies rows into
 * a growing array of object arrays, and closes the source whatever happens. Reads then move an
 * index over that array. Typed getters convert the stored object of the current row, and name
 * lookups go through the ordinal maps.
 */
using System;
using System.Collections.Generic;
using System.Data;

using NLog;

namespace Privitix.DAO
{
    /// <summary>
    /// A memory-only data reader, used to store results between database connection
    /// </summary>
    sealed class BufferedDataReader : IDataReader
    {
        /// <summary>
        /// Per-column metadata taken from the source reader, so GetFieldType and GetDataTypeName
        /// keep working after the source is closed.
        /// </summary>
        private struct FieldInfo
        {
            public Type     FieldType;
            public string   DataTypeName;
            public string   Name;
            public int      Ordinal;
        }

        /// <summary>
        /// Rows are buffered in an array that starts at 100 slots and grows by 1000 whenever it is
        /// full: 100, 1100, 2100 and so on.
        /// </summary>
        static readonly int Initial_Capacity = 100;
        static readonly int Capacity_Increment = 1000;
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private IDataReader m_reader;

        /// <summary>
        /// Position of the current row in m_recordSet; every indexer and getter reads the row at
        /// this position.
        /// </summary>
        private int         m_iIndex = 0;
        /// <summary>
        /// Number of rows actually filled, which can be smaller than m_recordSet.Length.
        /// </summary>
        private int         m_iCount = 0;
        private int         m_iFieldCount = 0;
        private object[][]  m_recordSet = null;
        private FieldInfo[] m_arrFieldInfo;
        private bool        m_bIsClosed = false;

        /// <summary>
        /// The exact-name map keeps only the first ordinal of a repeated name. The lowercased map
        /// is keyed by ToLowerInvariant, so names that differ only in case share one entry.
        /// </summary>
        private Dictionary<string, int> m_diNameToOrdinal = new Dictionary<string, int>();
        private Dictionary<string, int> m_diNameToOrdinalIgnoreCase = new Dictionary<string, int>();
        private Dictionary<int, string> m_diOrdinalToName = new Dictionary<int, string>();

        public BufferedDataReader(IDataReader reader)
        {
            m_reader = reader;
            try
            {
                m_iFieldCount = m_reader.FieldCount;
                m_recordSet = new object[Initial_Capacity][];

                m_arrFieldInfo = new FieldInfo[m_iFieldCount];
                for (int ii = 0; ii < m_iFieldCount; ii++)
                {
                    string fieldName = m_reader.GetName(ii);
                    // A repeated exact name keeps its first ordinal. Names that differ only in
                    // case both pass this check, so the lowercased entry ends up with the later
                    // ordinal: columns "Id" at 0 and "ID" at 1 give "id" -> 1.
                    if (!m_diNameToOrdinal.ContainsKey(fieldName))
                    {
                        m_diNameToOrdinal[fieldName] = ii;
                        m_diNameToOrdinalIgnoreCase[fieldName.ToLowerInvariant()] = ii;
                    }
                    m_arrFieldInfo[ii] = new FieldInfo()
                    {
                        FieldType = m_reader.GetFieldType(ii),
                        Ordinal = ii,
                        Name = fieldName,
                        DataTypeName = m_reader.GetDataTypeName(ii)
                    };
                    // Every ordinal gets a name here, duplicates included, so GetName works for
                    // all columns.
                    m_diOrdinalToName[ii] = fieldName;
                }

                // The do-while copies the current row before the first Read call, so the source
                // must already be positioned on its first row when it is passed in.
                do
                {
                    if (m_iCount == m_recordSet.Length)
                        Array.Resize(ref m_recordSet, m_recordSet.Length + Capacity_Increment);

                    m_recordSet[m_iCount] = new object[m_iFieldCount];
                    // Each row gets a fresh array sized to the field count, so stored rows never
                    // share storage.
                    m_reader.GetValues(m_recordSet[m_iCount]);
                    m_iCount++;
                }
                while (m_reader.Read());
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
            finally
            {
                // The source reader is closed on success and on failure alike; errors are logged
                // under the exception type name and rethrown unchanged.
                m_reader.Close();
            }
        }

        #region IDataReader Members

        /// <summary>
        /// Drops the buffered rows and metadata and zeroes the counters; any getter that indexes
        /// into them afterwards throws NullReferenceException.
        /// </summary>
        public void Close()
        {
            //Free up memory after processing is complete
            m_bIsClosed = true;
            m_recordSet = null;
            m_diNameToOrdinal = null;
            m_diOrdinalToName = null;
            m_arrFieldInfo = null;
            m_iCount = 0;
            m_iIndex = 0;
            m_iFieldCount = 0;
        }

        public int Depth
        {
            get { throw new NotImplementedException(); }
        }

        public DataTable GetSchemaTable()
        {
            throw new NotImplementedException();
        }

        public bool IsClosed
        {
            get { return m_bIsClosed; }
        }

        public bool NextResult()
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Compares the index before it is incremented against the last row, and increments even
        /// when returning false. With 3 buffered rows, successive calls return true, true, false
        /// and leave Index at 1, 2, then 3.
        /// </summary>
        public bool Read()
        {
            return (Index++ < m_iCount - 1);
        }

        public int RecordsAffected
        {
            get { return m_reader.RecordsAffected; }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            m_recordSet = null;
            m_diNameToOrdinal = null;
            m_diOrdinalToName = null;
            m_reader.Dispose();
        }

        #endregion

        #region IDataRecord Members

        public int FieldCount
        {
            get { return m_iFieldCount; }
        }

        /// <summary>
        /// The typed getters convert the stored object with System.Convert, so a stored Int64 value
        /// 5 still yields 5 from GetInt32.
        /// </summary>
        public bool GetBoolean(int i)
        {
            return Convert.ToBoolean(this[i]);
        }

        public byte GetByte(int i)
        {
            // Unlike the other getters this is an unboxing cast, so the stored object must be a
            // boxed byte; a boxed Int32 throws InvalidCastException.
            return (byte)this[i];
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            throw new NotImplementedException();
        }

        public char GetChar(int i)
        {
            return Convert.ToChar(this[i]);
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            throw new NotImplementedException();
        }

        public IDataReader GetData(int i)
        {
            throw new NotImplementedException();
        }

        public string GetDataTypeName(int i)
        {
            return m_arrFieldInfo[i].DataTypeName;
        }

        public DateTime GetDateTime(int i)
        {
            return Convert.ToDateTime(this[i]);
        }

        public decimal GetDecimal(int i)
        {
            return Convert.ToDecimal(this[i]);
        }

        public double GetDouble(int i)
        {
            return Convert.ToDouble(this[i]);
        }

        public Type GetFieldType(int i)
        {
            return m_arrFieldInfo[i].FieldType;
        }

        public float GetFloat(int i)
        {
            return Convert.ToSingle(this[i]);
        }

        public Guid GetGuid(int i)
        {
            // A Guid column is unboxed directly. Any other column is turned into a string and
            // parsed by the Guid constructor, which throws on text not in a Guid format.
            if (m_arrFieldInfo[i].FieldType == typeof(Guid))
                return (Guid)this[i];
            else
                return new Guid(Convert.ToString(this[i]));
        }

        public short GetInt16(int i)
        {
            return Convert.ToInt16(this[i]);
        }

        public int GetInt32(int i)
        {
            return Convert.ToInt32(this[i]);
        }

        public long GetInt64(int i)
        {
            return Convert.ToInt64(this[i]);
        }

        public string GetName(int i) 
        { 
            return m_diOrdinalToName[i]; 
        }

        public int GetOrdinal(string name)
        {
            return m_GetOrdinal(name);
        }

        public string GetString(int i)
        {
            return Convert.ToString(this[i]);
        }

        public object GetValue(int i)
        {
            return this[i];
        }

        public int GetValues(object[] values)
        {
            // Copies from the current row only as many values as both arrays hold: 5 fields into a
            // 3-slot array copies 3 and returns 3.
            object[] readFrom = m_recordSet[Index];
            int copied = Math.Min(readFrom.Length, values.Length);
            Array.Copy(readFrom, values, copied);
            return copied;
        }

        public bool IsDBNull(int i)
        {
            // ADO.NET readers store database nulls as DBNull.Value through GetValues, so a type
            // test finds them.
            return this[i] is DBNull;
        }

        public object this[string name]
        {
            get
            {
                return this[m_GetOrdinal(name)];
            }
        }

        public object this[int i]
        {
            get
            {
                return m_recordSet[this.Index][i];
            }
        }

        #endregion

        /// <summary>
        /// Tries the exact name first, then the lowercased form, so "NAME" finds a column "name".
        /// An unknown name throws IndexOutOfRangeException carrying the name.
        /// </summary>
        private int m_GetOrdinal(string name)
        {
            int ordinal = -1;

            if (!m_diNameToOrdinal.TryGetValue(name, out ordinal))
            {
                if (!m_diNameToOrdinalIgnoreCase.TryGetValue(name.ToLowerInvariant(), out ordinal))
                {
                    throw new IndexOutOfRangeException(name);
                }
            }
            return ordinal;
        }
        private int Index 
        { 
            get { return m_iIndex; } 
            set { m_iIndex = value; }
        }
    }
}

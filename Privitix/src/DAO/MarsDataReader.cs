using System;
using System.Data;

namespace Privitix.DAO
{
    /// <summary>
    /// Wraps the reader of a connection without multiple active result sets (MARS). It reads from
    /// the database until BufferResult is called; then the rest of the result is moved into a
    /// BufferedDataReader, so the connection can run another command while the caller keeps
    /// reading.
    /// </summary>
    sealed class MarsDataReader : IDataReader
    {
        /// <summary>
        /// The database reader, or the BufferedDataReader after BufferResult.
        /// </summary>
        private IDataReader m_reader;

        private bool m_bBuffered = false;

        /// <summary>
        /// Read has been called at least once.
        /// </summary>
        private bool m_bStarted = false;

        /// <summary>
        /// The last Read returned true.
        /// </summary>
        private bool m_bOnRow = false;

        /// <summary>
        /// Set when the result was buffered before the first Read: the buffer already stands on
        /// the first row, so the next Read must not move.
        /// </summary>
        private bool m_bFirstRowPending = false;

        /// <summary>
        /// Set when the result was buffered after the last row: Read returns false.
        /// </summary>
        private bool m_bExhausted = false;

        public MarsDataReader(IDataReader reader)
        {
            m_reader = reader;
        }

        /// <summary>
        /// Copies what is left of the result into memory and closes the database reader.
        /// </summary>
        public void BufferResult()
        {
            if (m_bBuffered)
                return;

            m_bBuffered = true;
            if (!m_bStarted)
            {
                // BufferedDataReader copies from the current row, so the first row is read here.
                if (m_reader.Read())
                {
                    m_reader = new BufferedDataReader(m_reader);
                    m_bFirstRowPending = true;
                }
                else
                {
                    m_reader.Close();
                    m_bExhausted = true;
                }
            }
            else if (m_bOnRow)
            {
                // The current row becomes row 0 of the buffer; the next Read moves past it.
                m_reader = new BufferedDataReader(m_reader);
            }
            else
            {
                m_reader.Close();
                m_bExhausted = true;
            }
        }

        #region IDataReader Members

        public bool Read()
        {
            m_bStarted = true;
            if (m_bExhausted)
            {
                m_bOnRow = false;
            }
            else if (m_bFirstRowPending)
            {
                m_bFirstRowPending = false;
                m_bOnRow = true;
            }
            else
            {
                m_bOnRow = m_reader.Read();
            }
            return m_bOnRow;
        }

        public void Close()
        {
            m_reader.Close();
        }

        public int Depth
        {
            get { return m_reader.Depth; }
        }

        public DataTable GetSchemaTable()
        {
            return m_reader.GetSchemaTable();
        }

        public bool IsClosed
        {
            get { return m_reader.IsClosed; }
        }

        public bool NextResult()
        {
            return m_reader.NextResult();
        }

        public int RecordsAffected
        {
            get { return m_reader.RecordsAffected; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            m_reader.Dispose();
        }

        #endregion

        #region IDataRecord Members

        public int FieldCount
        {
            get { return m_reader.FieldCount; }
        }

        public bool GetBoolean(int i)
        {
            return m_reader.GetBoolean(i);
        }

        public byte GetByte(int i)
        {
            return m_reader.GetByte(i);
        }

        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            return m_reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        }

        public char GetChar(int i)
        {
            return m_reader.GetChar(i);
        }

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            return m_reader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        public IDataReader GetData(int i)
        {
            return m_reader.GetData(i);
        }

        public string GetDataTypeName(int i)
        {
            return m_reader.GetDataTypeName(i);
        }

        public DateTime GetDateTime(int i)
        {
            return m_reader.GetDateTime(i);
        }

        public decimal GetDecimal(int i)
        {
            return m_reader.GetDecimal(i);
        }

        public double GetDouble(int i)
        {
            return m_reader.GetDouble(i);
        }

        public Type GetFieldType(int i)
        {
            return m_reader.GetFieldType(i);
        }

        public float GetFloat(int i)
        {
            return m_reader.GetFloat(i);
        }

        public Guid GetGuid(int i)
        {
            return m_reader.GetGuid(i);
        }

        public short GetInt16(int i)
        {
            return m_reader.GetInt16(i);
        }

        public int GetInt32(int i)
        {
            return m_reader.GetInt32(i);
        }

        public long GetInt64(int i)
        {
            return m_reader.GetInt64(i);
        }

        public string GetName(int i)
        {
            return m_reader.GetName(i);
        }

        public int GetOrdinal(string name)
        {
            return m_reader.GetOrdinal(name);
        }

        public string GetString(int i)
        {
            return m_reader.GetString(i);
        }

        public object GetValue(int i)
        {
            return m_reader.GetValue(i);
        }

        public int GetValues(object[] values)
        {
            return m_reader.GetValues(values);
        }

        public bool IsDBNull(int i)
        {
            return m_reader.IsDBNull(i);
        }

        public object this[string name]
        {
            get { return m_reader[name]; }
        }

        public object this[int i]
        {
            get { return m_reader[i]; }
        }

        #endregion
    }
}

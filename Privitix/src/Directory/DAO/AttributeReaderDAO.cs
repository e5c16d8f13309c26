/*
 * Turns rows of the attribute table into typed attribute objects. ExecuteAttributeReader lazily
 * walks the readers that Execute yields, and CreateAttributeFromReader picks the value column from
 * the stored type name. It mirrors AttributeWriterDAO, which writes the type name and fills the
 * matching value column.
 */
using System;
using Privitix.DAO;
using System.Data;
using System.Collections.Generic;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Summary of AttributeReaderDAO
    /// </summary>
    public abstract class AttributeReaderDAO : DAOReaderBase
    {
        public AttributeReaderDAO()
		{}

        /// <summary>
        /// This is an iterator, so no query runs until the caller enumerates. Each attribute is
        /// built while the reader sits on its row.
        /// </summary>
        protected IEnumerable<AttributeBase> ExecuteAttributeReader()
        {
           foreach (IDataReader reader in this.Execute())
           {
			   yield return CreateAttributeFromReader(reader);
			}
        }

        public static AttributeBase CreateAttributeFromReader(IDataReader reader)
        {
            AttributeBase attribute = null;

            int iAttributeID = GetInteger(reader, AttributeWriterDAO.ATTRIBUTE_ID_COLUMN);
            string strAttributeType = GetString(reader, AttributeWriterDAO.ATTRIBUTE_TYPE_COLUMN);
            string strName = GetString(reader, AttributeWriterDAO.ATTRIBUTE_NAME_COLUMN);
            // attribute_type holds a CLR full name, the same typeof(T).FullName the writer stores,
            // for example System.Int32 for int. A type name other than string, int, double or bool
            // matches no branch, and the method returns null.
            if (strAttributeType == typeof(String).FullName)
            {
                // Decoding string values
                attribute = CreateAttribute<string>(iAttributeID, strName, GetString(reader, AttributeWriterDAO.ATTRIBUTE_STRING_VALUE_COLUMN));
            }
            else if (strAttributeType == typeof(int).FullName)
            {
                // Decoding int values
                attribute = CreateAttribute<int>(iAttributeID, strName, GetInteger(reader, AttributeWriterDAO.ATTRIBUTE_INT_VALUE_COLUMN));
            }
            else if (strAttributeType == typeof(double).FullName)
            {
                // Decoding double values
                attribute = CreateAttribute<double>(iAttributeID, strName, GetDouble(reader, AttributeWriterDAO.ATTRIBUTE_DOUBLE_VALUE_COLUMN));
            }
            else if (strAttributeType == typeof(bool).FullName)
            {
                // Decoding bool values
                attribute = CreateAttribute<bool>(iAttributeID, strName, GetBool(reader, AttributeWriterDAO.ATTRIBUTE_BOOL_VALUE_COLUMN));
            }

            return attribute;
        }

        /// <summary>
        /// The generic helper lets each branch build Attribute of the matching type from the value
        /// read for it.
        /// </summary>
        private static Attribute<T> CreateAttribute<T>(int iID, string strName, T tValue)
        {
            return new Attribute<T>(iID, strName, tValue);
        }
    }
}

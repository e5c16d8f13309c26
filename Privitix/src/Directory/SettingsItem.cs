/*
 * Immutable value type for one setting row: identifier, key, type name, value, description,
 * namespace, categories, BO type and visibility, each exposed through a read-only property marked
 * for serialization, with values fixed at construction.
 */
using System;
using Privitix.Serialization;

namespace Privitix.Directory
{
	[Serialize]
	public struct SettingsItem 
	{
		private int m_iID;
		private string m_strKey;
		private string m_strType;
		private Object m_oValue;
		private string m_strDescription;
		private string m_strNamespace;
		private string[] m_arrCategories;
		private string m_strBOType;
		private bool m_bVisible;

		/// <summary>
		/// Short form for a bare key, type and value: ID 0, visibility false and every other field
		/// null.
		/// </summary>
		public SettingsItem(string strKey, string strType, object oValue)
		{
			m_iID = 0;
			m_strKey = strKey;
			m_strType = strType;
			m_oValue = oValue;
			m_strDescription = null;
			m_strNamespace = null;
			m_arrCategories = null;
            m_strBOType = null;
			m_bVisible = false;
		}

        /// <summary>
        /// Full form. The categories array is stored by reference, so later changes to the caller's
        /// array show through Categories.
        /// </summary>
        public SettingsItem(int iID, string strKey, string strType, object oValue, string strDescription, string strNamespace, string[] arrCategories, string strBOType, bool bVisible)
        {
            m_iID = iID;
            m_strKey = strKey;
            m_strType = strType;
            m_oValue = oValue;
            m_strDescription = strDescription;
            m_strNamespace = strNamespace;
            m_arrCategories = arrCategories;
            m_strBOType = strBOType;
            m_bVisible = bVisible;
        }

		[Serialize]
		public int ID
		{
			get { return m_iID; }
		}

		/// <summary>
		/// The lowercase key, type and value are the names Settings reads from items, as in
		/// settingsItem.key in SetSettingsItem and ExportJSON.
		/// </summary>
		[Serialize]
		public string key
		{
			get { return m_strKey; }
		}

		[Serialize]
		public string type
		{
			get { return m_strType; }
		}

		[Serialize]
		public object value
		{
			get { return m_oValue; }
		}

		[Serialize]
		public string Description
		{
			get { return m_strDescription; }
		}

		[Serialize]
		public string Namespace
		{
			get { return m_strNamespace; }
		}

		[Serialize]
		public string[] Categories
		{
			get { return m_arrCategories; }
		}

		[Serialize]
		public string BOType
		{
			get { return m_strBOType; }
		}

		[Serialize]
		public bool Visible
		{
			get { return m_bVisible; }
		}
	}
}

/*
 * Describes one registered type: its assembly, full type name, base type, descriptions, versions
 * and an optional bag of raw field values. It is built either from a row-like dictionary plus an
 * instance ID or from a reflected Type, and the typed getters read the bag. Equality and hashing
 * look only at the type name.
 */
using System;
using System.Collections.Generic;

using NLog;

namespace Privitix.Reflection
{
	public struct LoadableType
	{
		private static Logger m_logger = LogManager.GetCurrentClassLogger();

		private int m_iID;
		private string m_strAssemblyName;
		private string m_strTypeName;
		private string m_strTypeDescription;
		private string m_strBaseType;
		private string m_strBaseTypeDescription;
		private string m_strVersion;
		private string m_strOldVersion;
		/// <summary>
		/// Null unless the dictionary constructor was used; while it is null every getter returns
		/// its default, ContainsField returns false and Fields returns null.
		/// </summary>
		private Dictionary<string, object> m_dicLoadArgs;
		private int m_iInstanceID;

		public LoadableType( Dictionary<string, object> dicArgs, int iInstanceID )
		{
			m_dicLoadArgs = dicArgs;
			m_iID = dicArgs.ContainsKey( "type_id" ) ? ( int )dicArgs["type_id"] : 0;
			m_strAssemblyName = dicArgs.ContainsKey( "assembly_name" ) ? dicArgs["assembly_name"] as string : null;
			m_strTypeName = dicArgs.ContainsKey( "type_name" ) ? dicArgs["type_name"] as string : null;
			m_strTypeDescription = dicArgs.ContainsKey( "type_description" ) ? dicArgs["type_description"] as string : null;
			m_strBaseType = dicArgs.ContainsKey( "base_type_name" ) ? dicArgs["base_type_name"] as string : null;
			m_strBaseTypeDescription = dicArgs.ContainsKey( "base_type_description" ) ? dicArgs["base_type_description"] as string : null;
			m_strVersion = dicArgs.ContainsKey( "version" ) ? dicArgs["version"] as string : "0.0.0.0";
			m_strOldVersion = dicArgs.ContainsKey( "oldVersion" ) ? dicArgs["oldVersion"] as string : "0.0.0.0";
			m_iInstanceID = iInstanceID;
		}

		public LoadableType( string strAssemblyName,
							string strTypeName,
							string strTypeDescription,
							string strBaseType,
							string strBaseTypeDescription,
							string strVersion )
		{
			m_iID = 0;
			m_strAssemblyName = strAssemblyName;
			m_strTypeName = strTypeName;
			m_strTypeDescription = strTypeDescription;
			m_strBaseType = strBaseType;
			m_strBaseTypeDescription = strBaseTypeDescription;
			m_strVersion = strVersion;
			m_strOldVersion = "0.0.0.0";
			m_dicLoadArgs = null;
			m_iInstanceID = 0;
		}

		/// <summary>
		/// Takes the assembly's simple name and version; descriptions and base type stay null.
		/// </summary>
		public LoadableType( Type type )
			: this(	type.Assembly.GetName().Name,
					type.FullName,
					null, null, null,
					type.Assembly.GetName().Version.ToString()
					)
		{
		}
		#region Properties

		public int ID
		{
			get
			{
				return m_iID;
			}

			internal set
			{
				m_iID = value;
			}
		}

		public string AssemblyName { get { return m_strAssemblyName; } }

		public string TypeName { get { return m_strTypeName; } }

		public string TypeDescription { get { return m_strTypeDescription; } }

		public string BaseType { get { return m_strBaseType; } }

		public string BaseTypeDescription { get { return m_strBaseTypeDescription; } }

		public int InstanceID { get { return m_iInstanceID; } }

		public string Version
		{
			get
			{
				return m_strVersion;
			}
		}

		public string OldVersion
		{
			get
			{
				return m_strOldVersion;
			}

			internal set
			{
				m_strOldVersion = value;
			}
		}

		#endregion

		public bool ContainsField( string strField )
		{
			return m_dicLoadArgs != null ? m_dicLoadArgs.ContainsKey( strField ) : false;
		}

		public Dictionary<string, object>.KeyCollection Fields
		{
			get
			{
				return m_dicLoadArgs != null ? m_dicLoadArgs.Keys : null;
			}
		}

		public object GetObject( string strField )
		{
			object oRtn = null;

			if( m_dicLoadArgs != null )
			{
				// A field missing from the bag throws KeyNotFoundException; DBNull is returned as
				// null.
				oRtn = m_dicLoadArgs[strField];

				if( oRtn == DBNull.Value )
				{
					oRtn = null;
				}
			}

			return oRtn;
		}

		public int GetInteger( string strField )
		{
			object o = this.GetObject( strField );
			// Parses the string form, so a stored 5L gives 5 while "5.0" throws FormatException.
			return o != null ? int.Parse( o.ToString() ) : 0;
		}

		public string GetString( string strField )
		{
			object o = this.GetObject( strField );
			return o != null ? o.ToString() : null;
		}

		public bool GetBool( string strField )
		{
			object o = this.GetObject( strField );
			// Only a string form of exactly "1" is true; a boxed true prints "True" and gives
			// false.
			return o != null ? o.ToString() == "1" : false;
		}

		public double GetDouble( string strField )
		{
			object o = this.GetObject( strField );
			double dbl = 0;

			if( o != null )
			{
				dbl = Convert.ToDouble( o );
			}

			return dbl;
		}

		public override bool Equals( object obj )
		{
			// obj must be a LoadableType or the cast throws; the comparison is of type-name hash
			// codes.
			return ( ( LoadableType )obj ).GetHashCode() == this.GetHashCode();
		}

		public override int GetHashCode()
		{
			// A default value has a null TypeName, so hashing and equality throw on it.
			return TypeName.GetHashCode();
		}

		public override string ToString()
		{
			return TypeName;
		}
	}
}

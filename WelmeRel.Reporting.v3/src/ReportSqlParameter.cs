using System;
using System.Collections.Generic;
using System.Globalization;
using Privitix.Reflection;
using WelmeRel.Online.Reporting;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// A parameter declared by a query: its name, value type and how a value is picked. Stored in
	/// reportv3_query_parameter and created again by type name through the loadable scan.
	/// </summary>
	[BaseType(Description = "Report query parameter")]
	public abstract class ReportSqlParameter : ILoadable
	{
		private string m_strName;
		private bool m_bMultiValue;
		private Type m_dataType = typeof(string);
		private object m_oDefaultValue;
		private Dictionary<string, object> m_diFields = new Dictionary<string, object>();

		protected ReportSqlParameter()
		{
		}

		protected ReportSqlParameter(string strName, bool bMultiValue, Type dataType)
		{
			if (string.IsNullOrEmpty(strName))
				throw new ArgumentException("strName is null or empty.", "strName");

			m_strName = strName;
			m_bMultiValue = bMultiValue;
			m_dataType = dataType ?? typeof(string);
		}

		/// <summary>
		/// Name of the parameter, as used in the query text ([Name]).
		/// </summary>
		public string Name
		{
			get { return m_strName; }
			protected set { m_strName = value; }
		}

		/// <summary>
		/// Name shown to users; the localized text is looked up by it.
		/// </summary>
		public virtual string FriendlyName
		{
			get { return m_strName; }
		}

		/// <summary>
		/// True when the parameter takes a list of values.
		/// </summary>
		public bool MultiValue
		{
			get { return m_bMultiValue; }
		}

		/// <summary>
		/// Type of the value(s) the parameter takes.
		/// </summary>
		public Type DataType
		{
			get { return m_dataType; }
		}

		/// <summary>
		/// Value used when a report gives none; null when there is no default.
		/// </summary>
		public virtual object DefaultValue
		{
			get { return m_oDefaultValue; }
			protected set { m_oDefaultValue = value; }
		}

		/// <summary>
		/// The type specific settings (value_field, label_field, user_def_value, custom_value), keyed
		/// by their column names in reportv3_query_parameter.
		/// </summary>
		public Dictionary<string, object> Fields
		{
			get { return m_diFields; }
		}

		/// <summary>
		/// The control (.ascx) that edits a value of this parameter.
		/// </summary>
		public abstract string VirtualASCXFilePath { get; }

		/// <summary>
		/// The values a user can choose from; empty when the value is typed in freely.
		/// </summary>
		/// <param name="dependencyValues">Values of the parameters this one depends on (may be null).</param>
		/// <param name="strScopeID">Scope of the report definition, to find queries by name.</param>
		public virtual IEnumerable<GenericParameterValue> GetValues(ParameterValues dependencyValues, string strScopeID)
		{
			yield break;
		}

		/// <summary>
		/// Turns a picked value into the parameter stored with a report: an array parameter for a
		/// multi value parameter, a generic parameter otherwise.
		/// </summary>
		public virtual ReportParameter ToStorableParameter(object value)
		{
			if (MultiValue)
			{
				object[] arr = value as object[];
				if (arr == null && value != null)
				{
					System.Collections.IEnumerable e = value as System.Collections.IEnumerable;
					if (e != null && !(value is string))
					{
						List<object> lst = new List<object>();
						foreach (object o in e)
							lst.Add(ConvertValue(o));
						arr = lst.ToArray();
					}
					else
					{
						arr = new object[] { ConvertValue(value) };
					}
				}
				else if (arr != null)
				{
					arr = Array.ConvertAll(arr, ConvertValue);
				}
				return new ArrayReportParameter(arr ?? new object[0]);
			}

			return new GenericReportParameter(ConvertValue(value));
		}

		/// <summary>
		/// Converts a value (often text from a form or a query string) to DataType; values that
		/// do not convert are passed on as they are.
		/// </summary>
		protected object ConvertValue(object value)
		{
			if (value == null || value is DBNull || m_dataType == null || m_dataType.IsInstanceOfType(value))
				return value is DBNull ? null : value;

			try
			{
				if (m_dataType == typeof(Guid))
					return new Guid(Convert.ToString(value, CultureInfo.InvariantCulture));
				if (m_dataType == typeof(TimeSpan))
					return TimeSpan.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
				if (m_dataType.IsEnum)
					return Enum.Parse(m_dataType, Convert.ToString(value, CultureInfo.InvariantCulture));
				return Convert.ChangeType(value, m_dataType, CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return value;
			}
		}

		#region ILoadable Members

		public virtual void Load(LoadableType loadableType)
		{
			foreach (string strField in loadableType.Fields)
			{
				m_diFields[strField] = loadableType.GetObject(strField);
			}

			m_strName = loadableType.GetString("param_name");
			m_bMultiValue = ReadBool(loadableType, "multi");

			string strDataType = loadableType.ContainsField("data_type") ? loadableType.GetString("data_type") : null;
			m_dataType = string.IsNullOrEmpty(strDataType) ? typeof(string) : (FindType(strDataType) ?? typeof(string));

			string strDefault = loadableType.ContainsField("default_value") ? loadableType.GetString("default_value") : null;
			m_oDefaultValue = string.IsNullOrEmpty(strDefault) ? null : ConvertValue(strDefault);
		}

		public virtual void Install(LoadableType loadableType)
		{
		}

		public virtual void Upgrade(LoadableType loadableType)
		{
		}

		public virtual List<Type> Dependencies
		{
			get { return new List<Type>(); }
		}

		#endregion

		/// <summary>
		/// A field as text, or null when the parameter has no such field.
		/// </summary>
		protected string GetField(string strField)
		{
			object o;
			if (m_diFields.TryGetValue(strField, out o) && o != null && !(o is DBNull))
				return Convert.ToString(o, CultureInfo.InvariantCulture);
			return null;
		}

		protected void SetField(string strField, object value)
		{
			m_diFields[strField] = value;
		}

		/// <summary>
		/// Reads a flag stored as a bit (database), as 1/0 or as True/False (template XML).
		/// </summary>
		protected static bool ReadBool(LoadableType loadableType, string strField)
		{
			if (!loadableType.ContainsField(strField))
				return false;
			object o = loadableType.GetObject(strField);
			if (o == null) return false;
			if (o is bool) return (bool)o;
			string s = o.ToString();
			bool b;
			if (bool.TryParse(s, out b)) return b;
			return s == "1";
		}

		/// <summary>
		/// Finds a type by full name in mscorlib or any loaded assembly.
		/// </summary>
		protected static Type FindType(string strTypeName)
		{
			Type type = Type.GetType(strTypeName, false);
			if (type == null)
			{
				foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
				{
					type = asm.GetType(strTypeName, false);
					if (type != null)
						break;
				}
			}
			return type;
		}

		public override bool Equals(object obj)
		{
			ReportSqlParameter other = obj as ReportSqlParameter;
			return other != null && other.GetType() == GetType() && other.Name == Name;
		}

		public override int GetHashCode()
		{
			return (Name ?? string.Empty).GetHashCode() ^ GetType().GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}[{1}]", GetType().Name, Name);
		}
	}
}

/*
 * Attribute that marks classes, structs, enums, interfaces, fields and properties for
 * serialization and carries per-member options: an output name, a handler name, a decimal count,
 * an array item type and an omit-empty flag. AllowMultiple lets one member carry several, told
 * apart by Namespace, which defaults to "Default". The reflection lookup takes the one whose
 * Namespace matches the requested namespace, but on a type it takes the first found.
 */
using System;

namespace Privitix.Serialization
{
	/// <summary>
	/// When serializing, serialize attributes.
	/// </summary>
	/// <example>
	/// [Serialize("a")]
	/// string MyMember;
	/// </example>
	[AttributeUsage(AttributeTargets.Class | 
		AttributeTargets.Struct | 
		AttributeTargets.Enum | 
		AttributeTargets.Property | 
		AttributeTargets.Field | 
		AttributeTargets.Interface, Inherited = false, AllowMultiple = true)]
	public class SerializeAttribute : System.Attribute 
	{
		private Type m_elementType = null;
		/// <summary>
		/// Stays null unless given; the reflection helpers then fall back to the member name,
		/// camel-cased on request.
		/// </summary>
		private string m_name = null;
		private string m_strCustomDelegateName = null;
		private int m_numDecimals = -1;
		private bool m_bOmitEmpty = false;
		private string _strNamespace = DefaultNamespace;

		public static readonly string DefaultNamespace = "Default";

		public SerializeAttribute()
		{

		}

		public SerializeAttribute(string name)
		{
			this.m_name = name;
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}
		
		public string SerializationHandlerName
		{
			get { return m_strCustomDelegateName; }
			set { m_strCustomDelegateName = value; }
		}
		
		public int numDecimals
		{
			get { return m_numDecimals; }
			set { m_numDecimals = value; }
		}

		public Type ArrayItemType
		{
			get { return m_elementType; }
			set { m_elementType = value; }
		}

		public bool OmitEmpty
		{
			get { return m_bOmitEmpty; }
			set { m_bOmitEmpty = value; }
		}

		public string Namespace
		{
			get { return _strNamespace; }
			set { _strNamespace = value; }
		}
	}
}

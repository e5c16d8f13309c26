using System;

namespace WelmeRel.Online.Net.Http.Rpc
{
	/// <summary>
	/// Attributes used by the RPC system.
	/// Names a data transfer type of an RPC handler class, so its validation metadata is generated
	/// with the handler (HandlerReflector). One attribute per type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = true)]
	public class TypeInformationAttribute : System.Attribute
	{
		private Type m_type;

		public TypeInformationAttribute(Type type)
		{
			m_type = type;
		}

		public Type Type
		{
			get { return m_type; }
		}
	}
}

/*
 * Turns an object into an XmlDocument. It writes the object as UTF-8 XML to a memory stream and
 * then loads the stream back.
 */
namespace Privitix.Web.Services.Soap
{
	using System;
	using System.IO;
	using System.Xml;
	using Privitix.Serialization;

	public class XmlResponse
	{
		private XmlDocument m_ResponseXml;

		public XmlResponse()
		{
			m_ResponseXml = new XmlDocument();
		}

		public XmlResponse(object o, string strRootName)
		{
			object serObj = o;

			// Exceptions are wrapped under an "error" root. Objects without SerializeAttribute are
			// wrapped under the given root name, or under the wrapper's default root when none is
			// given. Marked objects are serialized as they are.
			if(o is Exception)
			{
				serObj = new SerializationWrapper(o, "error");
			}
			else
			if(o.GetType().GetCustomAttributes(typeof(SerializeAttribute), false).Length == 0)
			{
				if(strRootName != null)
				{
					serObj = new SerializationWrapper(o, strRootName);
				}
				else
				{
					serObj = new SerializationWrapper(o);
				}
			}
			
			m_ResponseXml = new XmlDocument();
			
			using(MemoryStream s = new MemoryStream()) 
			{
				using(XmlWriter writer = new XmlTextWriter(s, System.Text.Encoding.UTF8)) {
					Xml.Serialize(serObj, writer, true, SerializeAttribute.DefaultNamespace);
					writer.Flush();

					// Rewinds the stream after the flush. Without this, Load would start reading
					// at the end of the written data.
					s.Position = 0;
					m_ResponseXml.Load(s);
				}
			}
		}

		public XmlDocument ResponseXml
		{
			get 
			{
				return m_ResponseXml;
			}
		}

		public static XmlResponse Create(object o) 
		{
			return Create(o, null);
		}

		public static XmlResponse Create(object o,  string strRootName) 
		{
			return new XmlResponse(o, strRootName);
		}
	}
}

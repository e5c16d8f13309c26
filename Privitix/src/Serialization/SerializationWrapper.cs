/*
 * Wraps one object so it can be written as JSON through Jayrock's IJsonExportable or as XML
 * through IXmlSerializable, in both cases by handing the wrapper itself to the project's
 * serializers. The wrapped value is exposed through ObjSerialize, and ObjectType records the
 * wrapped object's runtime type name at construction. Export fills in a UTC query timestamp when
 * none was supplied before serializing.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Privitix.Functional;

namespace Privitix.Serialization
{
	using ExportContext=Jayrock.Json.Conversion.ExportContext;
    
	[Serialize]
	public class SerializationWrapper : IJsonExportable, IXmlSerializable
	{
		public SerializationHandler CustomSerializationHandler = null;
		private object m_ObjSerialize;
		private UnaryFunction<object, object> m_xfrm;
		private string m_overrideName;
		private DateTime? m_dtQueryTimeStamp;
	    
		public SerializationWrapper()
		{
		}

		public SerializationWrapper(object objSerialize, UnaryFunction<object, object> xfrm, string overrideName, DateTime? dtTimeStamp)
		{
			m_ObjSerialize = objSerialize;
			m_xfrm = xfrm;
			m_overrideName = overrideName;
			m_dtQueryTimeStamp = dtTimeStamp;
			// Taken from the stored object rather than the transform's result; a null object
			// leaves ObjectType null.
			ObjectType = objSerialize == null ? null : objSerialize.GetType().Name;
		}
		/// <summary>
		/// These overloads chain to the four-argument constructor; those without a name argument
		/// use "result" as the override name.
		/// </summary>
		public SerializationWrapper(object objSerialize)
			: this(objSerialize, null, "result", null)
		{}
		public SerializationWrapper(object objSerialize, string overrideName, DateTime? dtTimeStamp)
			: this(objSerialize, null, overrideName, dtTimeStamp)
		{}
		public SerializationWrapper(object objSerialize, string overrideName)
			: this(objSerialize, null, overrideName, null)
		{}
		public SerializationWrapper(object objSerialize, UnaryFunction<object, object> xfrm)
			: this(objSerialize, xfrm, "result", null)
		{}

		[Serialize("objSerialize")]
		public object ObjSerialize
		{
			get
			{
				// The transform runs on every read, so its result is never cached; with no
				// transform the stored object is returned as is.
				return m_xfrm == null ? m_ObjSerialize : m_xfrm(m_ObjSerialize);
			}
		}
		
		[Serialize]
		public string ObjectType { get; private set; }
		
		public DateTime? QueryTimeStamp
		{
			get { return m_dtQueryTimeStamp; }
			set { m_dtQueryTimeStamp = value; }
		}

		public string CustomName
		{
			get { return m_overrideName; }
		}

		public void Export(ExportContext context, JsonWriter writer)
		{
			// The stamp is set only on the first export; later exports reuse it because the field
			// stays filled.
			if (!m_dtQueryTimeStamp.HasValue)
				m_dtQueryTimeStamp = DateTime.UtcNow;

			// Json serialize ourself
			Json.Serialize(this, writer, CustomSerializationHandler);
		}

		#region IXmlSerializable Members
		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void WriteXml(XmlWriter writer)
		{
			Xml.Serialize(this, writer);
		}
		#endregion
	}
}

/*
 * Holds the status a restarter server returns and converts it to and from XML, namely a Restarter
 * element containing one Response element with a Status attribute. ReadXml scans forward from the
 * current node and matches the status name without regard to case.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Privitix.Restarter.Client
{
	public enum RestarterStatus
	{
		/// <summary>
		/// Undefined is what a missing or unrecognised Status attribute becomes.
		/// </summary>
		Undefined = 0,
		OK,
		Error,
		NotSupported
	}

	public class RestarterResponse : IXmlSerializable
	{
		private RestarterStatus m_status = RestarterStatus.Undefined;

		public RestarterResponse()
		{
		}
		public RestarterResponse(RestarterStatus status)
		{
			m_status = status;
		}

		public RestarterStatus Status {get {return m_status;}}
		public override string ToString()
		{
			return m_status.ToString();
		}
		public System.Xml.Schema.XmlSchema GetSchema() {
			return (null);
		}

		public void ReadXml(System.Xml.XmlReader reader) {
			bool bRead = true;
			while(bRead)
			{
				if(reader.LocalName == "Response")
				{
					// Get status 
					string strStatus = reader.GetAttribute("Status");
					
					m_status = RestarterStatus.Undefined;
					if(strStatus != null)
					{
						foreach(RestarterStatus status in Enum.GetValues(typeof(RestarterStatus)))
						{
							if(String.Compare(status.ToString(), strStatus, true) == 0)
							{
								m_status = status;
								break;
							}
						}
					}
					
					reader.MoveToElement();
				}
				else if (reader.LocalName == "Restarter" && reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}

				if(!reader.Read())
				{
					bRead = false;
				}
			}
		}
		
		public void WriteXml(System.Xml.XmlWriter writer) {
			
			writer.WriteStartElement("Restarter");
			{
				// Write response
				writer.WriteStartElement("Response");
				{
					// Status
					writer.WriteStartAttribute("Status");
					writer.WriteString(m_status.ToString());
					writer.WriteEndAttribute();
				}
				writer.WriteEndElement();	// Response
			}
			writer.WriteEndElement();	// Restarter
		}
	}
}

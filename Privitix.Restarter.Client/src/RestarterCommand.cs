/*
 * Models one restarter request (an action, a target kind, an optional target name and named string
 * arguments) and converts it to and from the XML exchanged with the server. WriteXml emits a
 * Restarter element holding one Command element with Action, Target and optional Name attributes,
 * followed by one Argument element per entry. ReadXml walks the same layout node by node and
 * rebuilds the fields, matching enum names without regard to case.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Specialized;

namespace Privitix.Restarter.Client
{
	/// <summary>
	/// Undefined (0) is the default and the value ReadXml falls back to when Action is missing or
	/// names no member.
	/// </summary>
	public enum RestarterAction
	{
		Undefined = 0,
		Restart,
		Start,
		Stop,
		Ping
	}
	public enum RestarterTarget
	{
		Undefined = 0,
		Computer,
		Service,
		Program,
		Restarter
	}

	public class RestarterCommand : IXmlSerializable
	{
		private RestarterAction m_action = RestarterAction.Undefined;
		private RestarterTarget m_target = RestarterTarget.Undefined;
		private string m_strTargetName = null;

		/// <summary>
		/// Name/value pairs kept in insertion order, which is the order WriteXml emits them; null
		/// means no arguments.
		/// </summary>
		private ListDictionary m_listArguments = null;

		public RestarterCommand()
		{
		}
		public RestarterCommand(RestarterAction action, RestarterTarget target, string strTargetName, ListDictionary listArguments)
		{
			m_action = action;
			m_target = target;
			m_strTargetName = strTargetName;
			m_listArguments = listArguments;
		}

		public RestarterAction Action {get {return m_action;}}
		public RestarterTarget Target {get {return m_target;}}
		public string TargetName {get {return m_strTargetName;}}

		/// <summary>
		/// Returns null both when there are no arguments and when the name is absent.
		/// </summary>
		public string Argument(string strName)
		{
			return (m_listArguments != null) ? (string)m_listArguments[strName] : null;
		}

		public override string ToString()
		{
			// A null target name still leaves the trailing separator, e.g. "Stop, Program, ".
			return m_action.ToString() + ", " + m_target.ToString() + ", " + (m_strTargetName != null ? m_strTargetName : "");
		}

		public System.Xml.Schema.XmlSchema GetSchema() {
			return (null);
		}

		public void ReadXml(System.Xml.XmlReader reader) {
			if(m_listArguments == null)
			{
				m_listArguments = new ListDictionary();
			}
			// Clearing makes a reused instance hold only the arguments of the document being read.
			m_listArguments.Clear();

			bool bRead = true;
			// Starts at the reader's current node and scans forward until the closing Restarter
			// tag or the end of input, so the reader may be positioned anywhere before the Command
			// element.
			while(bRead)
			{
				if(reader.LocalName == "Command")
				{
					// Get action
					string strAction = reader.GetAttribute("Action");
					string strTarget = reader.GetAttribute("Target");
					m_strTargetName = reader.GetAttribute("Name");
					
					m_action = RestarterAction.Undefined;
					if(strAction != null)
					{
						foreach(RestarterAction action in Enum.GetValues(typeof(RestarterAction)))
						{
							// The comparison ignores case, so "restart" and "RESTART" both give
							// Restart; an unmatched string leaves Undefined.
							if(String.Compare(action.ToString(), strAction, true) == 0)
							{
								m_action = action;
								break;
							}
						}
					}

					// Get target
					m_target = RestarterTarget.Undefined;
					if(strTarget != null)
					{
						foreach(RestarterTarget target in Enum.GetValues(typeof(RestarterTarget)))
						{
							if(String.Compare(target.ToString(), strTarget, true) == 0)
							{
								m_target = target;
								break;
							}
						}
					}
					
					reader.MoveToElement();
				}
				else if (reader.LocalName == "Argument")
				{
					string strName = reader.GetAttribute("Name");
					string strValue = reader.GetAttribute("Value");
					
					// ListDictionary.Add throws ArgumentException if two Argument elements share a
					// Name, and ArgumentNullException if Name is missing.
					m_listArguments.Add(strName, strValue);
					reader.MoveToElement(); //Moves the reader back to the element node.
				}
				else if (reader.LocalName == "Restarter" && reader.NodeType == XmlNodeType.EndElement)
				{
					break;
				}

				bRead = reader.Read();
			}
		}
		
		public void WriteXml(System.Xml.XmlWriter writer) {
			
			writer.WriteStartElement("Restarter");
			{
				// Write command
				writer.WriteStartElement("Command");
				{
					// Action
					writer.WriteStartAttribute("Action");
					writer.WriteString(m_action.ToString());
					writer.WriteEndAttribute();

					// Target
					writer.WriteStartAttribute("Target");
					writer.WriteString(m_target.ToString());
					writer.WriteEndAttribute();

					// Target name
					if(m_strTargetName != null)
					{
						writer.WriteStartAttribute("Name");
						writer.WriteString(m_strTargetName);
						writer.WriteEndAttribute();
					}

				}
				writer.WriteEndElement();	// Command

				// Write args
				if(m_listArguments != null)
				{
					foreach(string strName in m_listArguments.Keys)
					{
						writer.WriteStartElement("Argument");
						{
							writer.WriteStartAttribute("Name");
							writer.WriteString(strName);
							writer.WriteEndAttribute();

							writer.WriteStartAttribute("Value");
							writer.WriteString((string)m_listArguments[strName]);
							writer.WriteEndAttribute();
						}
						writer.WriteEndElement();	// Argument
					}
				}
			}
			writer.WriteEndElement();	// Restarter
		}
	}
}

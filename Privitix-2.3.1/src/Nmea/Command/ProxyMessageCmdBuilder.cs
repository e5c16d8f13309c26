/*
 * Builds or reads a "_ProxyMessage" command. One constructor rebuilds it from a received
 * GenericCmd by copying its FRVAL arguments; the others build it from a client address, message,
 * optional timestamp and transport. Both paths keep every FRVAL twice: as a sentence in the
 * command and in a private list. The property getters search that list by name under a lock.
 */
using System;
using System.Collections;
using System.Threading;

namespace Privitix.Nmea.Command
{
	/// <summary>
	/// Summary description for ProxyMessageCmdBuilder.
	/// </summary>
	public class ProxyMessageCmdBuilder : FRCMD
	{
		private const string _ProxyMessage = "_ProxyMessage";
		/// <summary>
		/// Mirrors the FRVAL sentences added to this command so getters can read typed values. It
		/// is also the lock object in m_GetValue.
		/// </summary>
		private ArrayList m_listFRVAL = new ArrayList();

		/// <summary>
		/// A command name other than "_ProxyMessage" throws NmeaFormatException. Arguments that are
		/// not FRVAL sentences are dropped rather than copied.
		/// </summary>
		public ProxyMessageCmdBuilder(GenericCmd genericCmd) : base(genericCmd.ToSentence()) {
			if(genericCmd == null || genericCmd.Command != ProxyMessageCmdBuilder._ProxyMessage)
				throw new NmeaFormatException("Not a _ProxyMessage command");

			// Rebuild all FRVALS
			Sentence sentence = null;
			int i = 0;
			// GetSentenceArgument(i++) is read until it returns null.
			while((sentence = genericCmd.GetSentenceArgument(i++)) != null) {
				// Is this a FRVAL?
				if(FRVAL.IsFRVAL(sentence)) {
					// Store
					FRVAL frVal = new FRVAL(sentence);
					this.m_listFRVAL.Add(frVal);

					// Add sentence
					this.AddSentence(sentence);
				}
			}
		}

		/// <summary>
		/// DateTime.MinValue and a null transport mean the TimeStamp and Transport sentences are
		/// left out.
		/// </summary>
		public ProxyMessageCmdBuilder(string strClientAddress, string strMessage) : this(strClientAddress, strMessage, DateTime.MinValue, null) {
		}

		public ProxyMessageCmdBuilder(string strClientAddress, string strMessage, DateTime dtTimeStamp) : this(strClientAddress, strMessage, dtTimeStamp, null) {
		}

		/// <summary>
		/// Fields are added in the order ClientAddress, Message, TimeStamp, Transport, each only
		/// when given. Each field is added as a sentence and also stored in the list.
		/// </summary>
		public ProxyMessageCmdBuilder(string strClientAddress, string strMessage, DateTime dtTimeStamp, string strTransport) : base(null, _ProxyMessage, ParameterType.Nmea) {
			FRVAL frVal = null;

			// Client-Address field
			if(strClientAddress != null) {
				frVal = new FRVAL("ClientAddress", strClientAddress);
				this.AddSentence(frVal.ToSentence());

				// Store
				this.m_listFRVAL.Add(frVal);
			}

			// Message
			if(strMessage != null) {
				frVal = new FRVAL("Message", strMessage);
				this.AddSentence(frVal.ToSentence());

				// Store
				this.m_listFRVAL.Add(frVal);
			}

			// Time stamp field
			if(dtTimeStamp != DateTime.MinValue) {
				// DateTime.MinValue is the "unset" marker, so a timestamp equal to it is never
				// sent.
				frVal = new FRVAL("TimeStamp", dtTimeStamp);
				this.AddSentence(frVal.ToSentence());

				// Store
				this.m_listFRVAL.Add(frVal);
			}

			// Transport field
			if(strTransport != null) {
				frVal = new FRVAL("Transport", strTransport);
				this.AddSentence(frVal.ToSentence());

				// Store
				this.m_listFRVAL.Add(frVal);
			}
		}

		public string ClientAddress {
			get {
				return (string)this.m_GetValue("ClientAddress", typeof(string));
			}
		}

		public string Message {
			get {
				return (string)this.m_GetValue("Message", typeof(string));
			}
		}

		public DateTime TimeStamp {
			get {
				object o = this.m_GetValue("TimeStamp", typeof(DateTime));
				// An absent TimeStamp gives DateTime.MinValue, the same value the constructors
				// treat as unset.
				return (o == null) ? DateTime.MinValue : (DateTime)o;
			}
		}

		public string Transport {
			get {
				return (string)this.m_GetValue("Transport", typeof(string));
			}
		}

		/// <summary>
		/// Returns the first FRVAL whose IsName matches, converted by ValueAsObject to typeRet.
		/// Returns null when no entry matches, which the string getters pass on as null.
		/// </summary>
		private object m_GetValue(string strName, Type typeRet) {
			object objRet = null;
			
			// Lock
			Monitor.Enter(this.m_listFRVAL);
		
			// Monitor.Enter comes before try and Exit sits in finally, so the lock is released
			// even if ValueAsObject throws.
			try {
				// Look in all FRVAL's
				foreach(FRVAL frVal in this.m_listFRVAL) {
					if(frVal.IsName(strName)) {
						objRet = frVal.ValueAsObject(typeRet);
						break;
					}
				}
			}
			finally {
				// Release lock
				Monitor.Exit(this.m_listFRVAL);
			}

			return objRet;
		}
	}
}

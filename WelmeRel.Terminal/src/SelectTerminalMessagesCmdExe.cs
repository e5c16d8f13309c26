/*
 * Runs the _SelectTerminalMessages command. DoProcessSentence collects a session ID or a device ID
 * from FRVAL sentences. Commit then asks the first registered TerminalManager for that session's
 * messages and streams them back as a table. The reply starts with an FRRET giving the sentence
 * count. Two FRSCH sentences follow with the column names and the column types, and after them
 * comes one FRROW per message. Failures reach the caller as a GateCmdException.
 */
using System;
using System.IO;

using Privitix.Nmea;
using WelmeRel.Online;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online.Command;

namespace WelmeRel.Terminal
{
	[Loadable(Installable = true, Description = "Get a list of latest data sent to and from a device.")]
	public class SelectTerminalMessagesCmdExe : SystemCmd
	{
		public override void Begin()
		{
		}

		#region data members

		/// <summary>
		/// Both IDs stay 0 unless the matching sentence arrives. A nonzero device ID replaces this
		/// value in Commit.
		/// </summary>
		private long m_lngTerminalSessionID = 0;
		private int m_iDeviceID = 0;

		#endregion

		protected override void DoProcessSentence(Sentence sentence)
		{
			if (FRVAL.IsFRVAL(sentence) == false)
				return;

			try
			{
				FRVAL val = new FRVAL(sentence);
				if (val.IsName("TerminalSessionID"))
				{
					m_lngTerminalSessionID = long.Parse(val.Value);
				}
				else if (val.IsName("DeviceID")) 
				{
					// int.Parse throws on text outside the Int32 range, such as "3000000000". The
					// error is logged and rethrown.
					m_iDeviceID = int.Parse(val.Value);
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);
				m_nlog.Error("Error parsing {0}", sentence);
				throw;
			}
		}

		public override void Rollback()
		{
		}

		public override void Commit()
		{
			try
			{

				NmeaServiceApplication g = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
				WelmeRel.Online.Directory.Service.ServicePluginBag[] bags = g.GetServicePluginInformation(typeof(TerminalManager));
				// Only the first plugin entry is consulted. If it is missing or is not a
				// TerminalManager, the else branch throws.
				TerminalManager mgr = (bags.Length >= 1) ? g.GetServicePlugin(bags[0].ID) as TerminalManager : null;

				if (mgr != null)
				{
					// A device ID takes precedence over any TerminalSessionID that was sent. If
					// the device has no session, the ID becomes 0.
					if (m_iDeviceID != 0)
					{
						TerminalSessionBag session = mgr.GetTerminalSession(m_iDeviceID);
						m_lngTerminalSessionID = (session != null) ? session.ID : 0;
					}

					//_SelectTerminalMessages
					TerminalMessageBag[] bags2 = mgr.GetTerminalMessages(m_lngTerminalSessionID);

					//send results
					FRRET frret = new FRRET(null, this.FRCMD.Command, (bags2 != null) ? bags2.Length + 2 : 2);
					// The count covers the two FRSCH sentences plus one row per message. For
					// example, 5 messages give 7 and a null result gives 2.
					base.NmeaConnection.WelmeRelToProtocol(frret.ToSentence());

					//for the header
					{
						// This column order has to line up with the type array below and with the
						// field order of each row.
						string[] aFields = { "MessageID", "TimeStamp", "Transport", "Data", "Status", "Address", "Protocol", "SessionID" };
						FRSCH frsch_header = new FRSCH(aFields);
						base.NmeaConnection.WelmeRelToProtocol(frsch_header.ToSentence());
					}
					//for the types
					{
						Type[] aTypes = 
							{ typeof(Int64), typeof(DateTime), typeof(string), typeof(string), typeof(string), typeof(string), typeof(string), typeof(Int64)};
						FRSCH frsch_types = new FRSCH(aTypes);
						base.NmeaConnection.WelmeRelToProtocol(frsch_types.ToSentence());
					}
					if (bags2 != null)
					{
						foreach (TerminalMessageBag message in bags2)
						{
							// The timestamp goes through FRVAL.ToField and the payload through
							// ToAsciiHex, so neither is sent as its raw object.
							object[] row = { 
											   message.ID,
											   FRVAL.ToField(message.TimeStamp),
											   message.Transport,
											   message.ToAsciiHex(),
											   message.Status,
											   message.Address,
											   message.Protocol,
											   message.SessionID
										   };
							FRROW data = new FRROW(row);
							base.NmeaConnection.WelmeRelToProtocol(data.ToSentence());
						}
					}
				}
				else
				{
					throw new GateCmdException("Terminal Service Plugin not enabled");
				}
			}
			catch (Exception ex)
			{
				m_nlog.ErrorException(ex.GetType().ToString(), ex);

				// A GateCmdException of exactly that type is rethrown as it is. Any other
				// exception is wrapped with the command name.
				if (ex.GetType() == typeof(GateCmdException))
				{
					throw;
				}
				else
				{
					throw new GateCmdException("Error executing _SelectTerminalMessages. " + ex.Message, ex);
				}
			}
		}



		public override string Name { get { return "_SelectTerminalMessages"; } }
		public override string Namespace { get { return "WelmeRel"; } }

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();
	}
}

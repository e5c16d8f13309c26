/*
 * Decodes the byte stream of one device connection that may use any of four formats. A chunk of
 * exactly one 0x00 byte only refreshes the keep-alive; any other chunk is fed to each parser that
 * is still enabled. The first parser to yield a sentence (or, for the binary parser, an IMEI)
 * locks the connection onto its format: it clears the other flags and drops the other parsers.
 * Decoded reports pass through PoolLogin and ToWelmeRel before pending commands are processed.
 * CheckResponse frames outgoing bytes, the IPoolParser members delegate to whichever parser
 * remains, and ordinary generation-two reports also drive a throttled FMS gateway poll.
 */
using System;
using System.Text;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Nmea;
using Privitix.Geo;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Directory;

namespace WelmeRel.Jalneria
{
	public class JalneriaTcpProtocol : PoolProtocol, IPoolParser
	{
		#region Jalneria TCP

		/// <summary>
		/// Each parser is created lazily when data first arrives and is set to null once another
		/// format wins. Every flag starts true, so all formats are tried until one matches.
		/// </summary>
		private JalneriaTcpParser m_meiParser = null;
		bool m_bUseJalneriaParser = true;
		#endregion

		#region RedView
		private RedViewParser m_rwParser = null;
		private bool m_bUseRedViewParser = true;
		#endregion

        #region Jalneria 2.0

        private Jalneria2Parser m_mei2Parser = null;
        private bool m_bUseJalneria2Parser = true;

        #endregion

        #region Jalneria Binary Protocol
        private JalneriaBinaryParser m_binParser = null;
        bool m_bUseBinaryParser = true;
        #endregion

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		public JalneriaTcpProtocol( NmeaConnection conn )
			: base( conn )
		{
		}

		public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
		{
			NLog.LogManager.GetCurrentClassLogger().Info("JalneriaTcpProtocol.TranslateFromDevice.arrData = {0}", arrData.Length);

			// Only a chunk that is a single zero byte counts as keep-alive; a zero byte inside
			// longer data still goes to the parsers.
			if (arrData.Length == 1 && arrData[0] == 0x00)
			{
				NmeaConnection.KeepAlive();
			}
			else
			{
				// The flags are re-read before each call. If an earlier parser locks in during
				// this call, the later ones are skipped; for example, a legacy sentence clears the
				// binary, generation-two and RedView flags before their turn.
				if (m_bUseJalneriaParser)
					m_JalneriaFromDevice(arrData);
				if (m_bUseBinaryParser)
					m_BinaryFromDevice(arrData);
				if (m_bUseJalneria2Parser)
					m_Jalneria2FromDevice(arrData);
				if (m_bUseRedViewParser)
					m_RedViewFromDevice(arrData);
			}
		}

		private byte[] m_Merge( byte[] arrOne, byte[] arrTwo )
		{
			byte[] arrData = null;

			if( arrTwo == null || arrTwo.Length == 0 )
			{
				arrData = arrOne;
			}
			else
			{
				arrData = new byte[ arrOne.Length + arrTwo.Length ];
				for( int i = 0; i < arrOne.Length; i++ )
				{
					arrData[ i ] = arrOne[ i ];
				}
				for( int i = 0; i < arrTwo.Length; i++ )
				{
					arrData[ arrOne.Length + i ] = arrTwo[ i ];
				}
			}

			return arrData;
		}

		/// <summary>
		/// Unlike the text formats, the binary parser locks in as soon as it exposes an IMEI, even
		/// before a full report has arrived.
		/// </summary>
		private void m_BinaryFromDevice( byte[] arrData )
		{
			if (m_binParser == null)
				m_binParser = new JalneriaBinaryParser();
			m_binParser.Write(arrData);

			if (m_binParser.IMEI != null)
			{
				m_bUseJalneriaParser = false;
				m_bUseRedViewParser = false;
				m_bUseJalneria2Parser = false;
				m_bUseBinaryParser = true;
				m_mei2Parser = null;
				m_rwParser = null;
				m_meiParser = null;
			}

            // The IMEI may still be null here. When PoolLogin returns true, the method stops
            // before reading reports, sending an ACK or processing commands.
            if (PoolLogin(null, m_binParser.IMEI))
				return;

			JalneriaBinaryReport binReport = null;
			bool bSend = false;
			while ((binReport = m_binParser.NextReport()) != null)
			{
				ToWelmeRel(binReport.TrackPoint, binReport.Status);
				bSend = true;
			}

			// One ACK covers the whole batch and is sent only if at least one report was
			// forwarded. Pending commands are processed on every call, even when there were no
			// reports.
			if (bSend)
				NmeaConnection.ProtocolToDevice(m_binParser.ACK);
			ProcessPendingCommand("binary");
		}

		private void m_JalneriaFromDevice( byte[] arrData )
		{
			if (m_meiParser == null)
				m_meiParser = new JalneriaTcpParser();
			m_meiParser.Write(arrData);

			JalneriaTcpSentence meiSen = null;
			// Every decoded sentence re-applies the lock-in, then runs login, forwarding, login
			// acknowledgement and pending commands, in that order.
			while( ( meiSen = m_meiParser.NextSentence() as JalneriaTcpSentence ) != null )
			{
				m_bUseJalneriaParser = true;
				m_bUseRedViewParser = false;
				m_bUseJalneria2Parser = false;
				m_bUseBinaryParser = false;
				m_mei2Parser = null;
				m_rwParser = null;
				m_binParser = null;

                if (PoolLogin(meiSen.ToByteArray(), meiSen.ID))
					return;

				JalneriaTcpBase data = JalneriaTcpParser.CreateBase( meiSen );

				if( data != null && 
					( data.TrackPoint != null || data.Status != null ) )
				{
					TrackPoint tp = data.TrackPoint;

					// A track point without a time gets the device's last known UTC, or the
					// current UTC when that is also unset; position, velocity and validity are
					// kept.
					if (tp != null && tp.UTC == DateTime.MinValue)
					{
						DateTime dtTime = NmeaConnection.Device.TrackPoint.UTC;
						if (dtTime == DateTime.MinValue)
							dtTime = DateTime.UtcNow;

						tp = new TrackPoint(tp.Position, tp.Velocity, dtTime, tp.Valid);
					}

					ToWelmeRel(tp, data.Status);
				}

				// A login sentence is answered with an acknowledgement carrying the same ID, after
				// any report data in it has been forwarded.
				if( JalneriaTcpLogin.IsLogin( meiSen ) )
				{
					JalneriaTcpLoginAck login = new JalneriaTcpLoginAck( meiSen.ID, true );
					NmeaConnection.ProtocolToDevice( login.ToByteArray() );
				}

				ProcessPendingCommand(meiSen);
			}
		}

		private void m_RedViewFromDevice( byte[] arrData )
		{
			if (m_rwParser == null)
				m_rwParser = new RedViewParser();
			m_rwParser.Write(arrData);

			RedViewSentence redSen = null;
			while( ( redSen = m_rwParser.NextSentence() as RedViewSentence ) != null )
			{
				m_bUseJalneriaParser = false;
				m_bUseRedViewParser = true;
				m_bUseJalneria2Parser = false;
				m_bUseBinaryParser = false;
				m_mei2Parser = null;
				m_meiParser = null;
				m_binParser = null;

				if (PoolLogin(redSen.ToByteArray(), redSen.ID))
					return;

				RedViewBase data = RedViewParser.CreateBase( redSen );

				if (data != null)
				{
					ToWelmeRel(data.TrackPoint, data.Status);
				}

				ProcessPendingCommand(redSen);
			}
		}

		private void m_Jalneria2FromDevice( byte[] arrData )
		{
			if (m_mei2Parser == null)
				m_mei2Parser = new Jalneria2Parser();
			m_mei2Parser.Write(arrData);

			Jalneria2Sentence meiSen = null;
			while( ( meiSen = m_mei2Parser.NextSentence() as Jalneria2Sentence ) != null )
			{
				m_bUseJalneriaParser = false;
				m_bUseRedViewParser = false;
				m_bUseJalneria2Parser = true;
				m_bUseBinaryParser = false;
				m_meiParser = null;
				m_rwParser = null;
				m_binParser = null;

                if (PoolLogin(meiSen.ToByteArray(), meiSen.IMEI))
					return;

				Jalneria2Base data = Jalneria2Parser.CreateBase( meiSen );

				// Device definitions may add status fields before the report is forwarded, so
				// status must be filled before ToWelmeRel.
				if (data != null)
				{
					// An MTDeviceDefinition is also a JalneriaDeviceDefinition, so such
					// definitions get both CustomStatus and CustomInputs applied.
					MTDeviceDefinition md = NmeaConnection.Device.DeviceDefinition as MTDeviceDefinition;
                    JalneriaDeviceDefinition mde = NmeaConnection.Device.DeviceDefinition as JalneriaDeviceDefinition;
					if (md != null)
						md.CustomStatus(meiSen, data.Status);

                    if(mde !=  null)
                        mde.CustomInputs(meiSen, data.Status);

					// The three branches are exclusive: a transparent transmission carries an FMS
					// gateway answer, a chat message is relayed to the server, and only the
					// remaining reports are forwarded and may trigger a new gateway poll. A
					// prepared Reply is sent whichever branch ran.
					Jalneria2Transmission transmission = data as Jalneria2Transmission;
					if (transmission != null)
                    {
                        m_ReceiveFMSGatewayResponse(transmission);
                    }
                    else if (data.ChatMessage != null)
                    {
                        m_ReceiveChatMessage(data.ChatMessage, NmeaConnection);
                    }
                    else
                    {
                        // only trigger track point if not transparent transmission
                        ToWelmeRel(data.TrackPoint, data.Status);
                        m_SendFMSGatewayRequest();
                    }

					if( data.Reply != null )
					{
						NmeaConnection.ProtocolToDevice( data.Reply );
					}
				}
				m_nlog.Info("JalneriaTcpProtocol.m_Jalneria2FromDevice.ProcessPendingCommand = {0}", meiSen.ToString());
				ProcessPendingCommand(meiSen);
			}
		}

        /// <summary>
        /// Opens a trusted client, sends the text as a _ReceiveChatText command and disconnects, so
        /// each chat message uses its own connection.
        /// </summary>
        private static void m_ReceiveChatMessage(string strMessage, NmeaConnection connection)
        {
            WelmeRelClientTrust welmerelClient = new WelmeRelClientTrust();
            welmerelClient.ConnectTrusted();
            FRCMD cmd = new FRCMD(null, "_ReceiveChatText", strMessage);
            welmerelClient.CmdToServer(cmd);
            welmerelClient.Disconnect();
        }
		
		/// <summary>
		/// Wraps raw outgoing bytes in the framing of the device's protocol version; data shorter
		/// than 2 bytes, or with no Jalneria definition, goes out unchanged.
		/// </summary>
		public byte[] CheckResponse( byte[] arrData )
		{
			byte[] arrResp = arrData;
			JalneriaDeviceDefinition dd = NmeaConnection.Device.DeviceDefinition as JalneriaDeviceDefinition;
			if (arrData != null && arrData.Length >= 2)
			{
				if (dd != null)
				{
					if (dd.ProtocolVersion == JalneriaProtocolVersion.Legacy)
					{
						if (arrData[0] == (byte)'@' && arrData[1] == (byte)'@')
						{
							// ok
						}
						else
						{
							JalneriaTcpBuilder builder = new JalneriaTcpBuilder();
							builder.SetID(NmeaConnection.Device.IMEI);
							// Legacy framing reads the first two bytes as a big-endian command and
							// the rest as payload; bytes 41 01 05 give command 0x4101 with one
							// data byte, 05.
							builder.SetCommand((int)arrData[0] << 8 | arrData[1]);
							for (int i = 2; i < arrData.Length; i++)
							{
								builder.AddData(arrData[i]);
							}
							arrResp = builder.ToByteArray();
						}
					}
					else if (dd.ProtocolVersion == JalneriaProtocolVersion.GenerationTwo)
					{
						// Generation-two framing wraps the whole input, leading letter included,
						// with type "A" and the device IMEI. Input not starting with an uppercase
						// ASCII letter is sent unchanged.
						if (arrData[0] >= (byte)'A' && arrData[0] <= (byte)'Z')
						{
							Jalneria2Builder builder = new Jalneria2Builder("A", NmeaConnection.Device.IMEI, arrData);
							arrResp = builder.ToByteArray();
						}
					}
				}
			}

			return arrResp;
		}

		public override string StringID
		{
			get
			{
                return "Jalneria";
			}
		}

		public override IPoolParser PoolParser
		{
			get
			{
				return this;
			}
		}

		#region IPoolParser Members

		/// <summary>
		/// Resets every parser that still exists, which after lock-in is only the chosen one.
		/// </summary>
		public void Reset()
		{
			if (m_mei2Parser != null) 
				m_mei2Parser.Reset();
			if (m_meiParser != null) 
				m_meiParser.Reset();
			if (m_rwParser != null) 
				m_rwParser.Reset();
			if (m_binParser != null) 
				m_binParser.Reset();
		}

		/// <summary>
		/// Before lock-in several parsers can exist. The first non-null one in the order generation
		/// two, legacy, RedView, binary is used, and Write below follows the same order. ReadBuffer
		/// returns null and Write returns 0 when no parser exists.
		/// </summary>
		public byte[] ReadBuffer()
		{
			if (m_mei2Parser != null)
				return m_mei2Parser.ReadBuffer();
			else if (m_meiParser != null)
				return m_meiParser.ReadBuffer();
			else if (m_rwParser != null)
				return m_rwParser.ReadBuffer();
			else if (m_binParser != null)
				return m_binParser.ReadBuffer();
			return null;
		}

		public int  Write(byte[] arrData)
		{
			if (m_mei2Parser != null)
				return m_mei2Parser.Write(arrData);
			else if (m_meiParser != null)
				return m_meiParser.Write(arrData);
			else if (m_rwParser != null)
				return m_rwParser.Write(arrData);
			else if (m_binParser != null)
				return m_binParser.Write(arrData);
			return 0;
		}

		#endregion

        #region FMS Gateway

        /// <summary>
        /// Cached after the first lookup; -1 means there is no "FMS Gateway Port" meta field and
        /// disables polling. If the conversion throws, the cache stays empty and the lookup is
        /// retried on the next poll, because the caller catches and logs the exception.
        /// </summary>
        private int? m_iFMSGatewayPort = null; 
        private int m_GetFMSGatewayPort()
        {
            if (!m_iFMSGatewayPort.HasValue)
            {
                DeviceDefinitionMetaField meta = NmeaConnection.Device.DeviceDefinition.GetMetaFieldByName("FMS Gateway Port");
                m_iFMSGatewayPort = meta != null ? Convert.ToInt32(meta.Value) : -1;
            }
            return m_iFMSGatewayPort.Value;
        }

        /// <summary>
        /// Turns a gateway answer into a status-only report whose track point has position 0,0, no
        /// velocity, the transmission's UTC, and is marked invalid.
        /// </summary>
        private void m_ReceiveFMSGatewayResponse(Jalneria2Transmission trans)
        {
            FMSGatewayResponse resp = new FMSGatewayResponse(trans.Payload);
            ToWelmeRel(new TrackPoint(new Position(0d, 0d), null, trans.Utc, false), resp.GetStatus());
        }

		/// <summary>
		/// Starts at MinValue so the first ordinary report polls at once. After that, a poll needs
		/// strictly more than m_iFMSPollInterval (60) seconds since the last one.
		/// </summary>
		private DateTime m_dtLastTransmissionReq = DateTime.MinValue;
        private int m_iFMSPollInterval = 60;

        private void m_SendFMSGatewayRequest()
        {
            try
            {
                int iPort = m_GetFMSGatewayPort();					// Get the port we use to communicate with gateway
                if (iPort < 0)
                    return;

				if ((DateTime.UtcNow - m_dtLastTransmissionReq).TotalSeconds > m_iFMSPollInterval)
				{
					// The fixed ASCII payload goes to the gateway port as a transparent
					// transmission. The timestamp moves only if ProtocolToDevice returns without
					// throwing.
					Jalneria2TransmissionBuilder trans = new Jalneria2TransmissionBuilder(
						"A", NmeaConnection.Device.IMEI, DateTime.UtcNow, iPort, Encoding.ASCII.GetBytes("$PINVQ,999*45\r\n"));
					NmeaConnection.ProtocolToDevice(trans.ToByteArray());
					m_dtLastTransmissionReq = DateTime.UtcNow;
				}
            }
            catch (Exception e)
            {
                m_nlog.ErrorException("Error when sending transparent transmission command", e);
            }
        }

        #endregion
	}

	/// <summary>
	/// Decodes a legacy sentence with command 0x9016. Data byte 0 becomes DeviceRandom, byte 1 is
	/// skipped, a 32-bit count at offset 2 becomes WayPoints, and RMC data follows from offset 6.
	/// </summary>
	public class JalneriaTcpReadLoggedData : JalneriaTcpBase
	{
		byte  m_bteDeviceRandom = 0;
		int   m_iWayPoints = 0;

		public JalneriaTcpReadLoggedData( JalneriaTcpSentence sen )
			: base( sen )
		{}

		public byte DeviceRandom
		{
			get { return m_bteDeviceRandom; }
		}
		
		public int WayPoints
		{
			get { return m_iWayPoints; }
		}

		public static bool IsReadLoggedData( JalneriaTcpSentence sen )
		{
			return sen != null && sen.Command == 0x9016;
		}

		protected override Sentence BuildSentence()
		{
			throw new NotImplementedException("JalneriaTcpReadLoggedData.BuildSentence() The method or operation is not implemented.");
		}

		protected override void ParseSentence(Sentence sentence)
		{
			JalneriaTcpSentence sen = sentence as JalneriaTcpSentence;

			// A null sentence or a different command is rejected before parsing. Any error while
			// reading the fields, such as data too short or null, is rethrown as FormatException
			// with the original as the inner exception.
			if( !IsReadLoggedData( sen ) )
			{
				throw new FormatException( string.Format( "Not a Jalneria ReadLoggedData sentence {0}", sentence ) );
			}
			try
			{			
				byte[] data = sen.Data;
				m_bteDeviceRandom = data[0];
				m_iWayPoints = JalneriaTcpParser.ParseJalneriaInt32( data, 2 );
				ParseRMC( data, 6, data.Length - 6 );
			}
			catch( Exception e )
			{
				throw new FormatException( string.Format( "Could not parse {0}", sentence ), e );
			}
		}
	}
}

/*
 * Turns bytes and SMS messages from a tracking-device connection into WelmeRel track points and
 * status, trying four independent wire-format parsers on the same data. Whichever parser first
 * produces a message turns the other three off. From then on, TranslateFromDevice and the
 * IPoolParser Write and ReadBuffer route only to that parser. Each decoded message goes through
 * PoolLogin, then ToWelmeRel, then ProcessPendingCommand. Camera support is optional and is loaded
 * by reflection at most once per kind.
 */
using System;
using Privitix.Nmea;
using WelmeRel.Online.Net;
using Privitix.Message;
using WelmeRel_Shared;
using WelmeRel.Online.Command;
using System.Diagnostics;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online;
using Privitix.Reflection;
using System.Globalization;
using NLog;

namespace WelmeRel.BelroVel
{
    public class BelroVelProtocol : PoolProtocol, IPoolParser
    {
        BelroVelParser m_parser1 = new BelroVelParser();
        BelroVel2Parser m_parser2 = new BelroVel2Parser();
        BelroVel3Parser m_parser3 = new BelroVel3Parser();
        BelroVel4Parser m_parser4 = new BelroVel4Parser();

        /// <summary>
        /// Created on first use by reflection; they stay null when the camera assemblies cannot be
        /// loaded.
        /// </summary>
        ITZonePictureProcessor m_pictureProcessor = null;
        ITZonePictureProcessorBin m_pictureProcessorBin = null;

        /// <summary>
        /// Set before the load attempt, so a failed load is not retried on every chunk.
        /// </summary>
        bool m_bTriedToLoadPictureProcessor = false;
        bool triedToLoadPictureProcessorBin = false;

        /// <summary>
        /// All four start enabled. The first parser to decode a message clears the other three
        /// flags, and no code in this class sets a flag back to true.
        /// </summary>
        bool m_bUseParser1 = true; // As default
        bool m_bUseParser2 = true; // As default
        bool m_bUseParser3 = true; // As default
        bool m_bUseParser4 = true; // As default

        private static Logger nlog = LogManager.GetCurrentClassLogger();


        public BelroVelProtocol(NmeaConnection conn)
            : base(conn)
        {
        }

        /// <summary>
        /// SMS path: the sender address is used as the MSISDN login before the report's track point
        /// and status are forwarded and pending commands are checked.
        /// </summary>
        public override void TranslateFromDevice(ProviderMessage msg)
        {
            BelroVelSmsReport tR = new BelroVelSmsReport(msg.Message);

            NmeaConnection.Login("MSISDN", msg.ClientAddress, null);
            
            ToWelmeRel(tR.TrackPoint, tR.Status);

            ProcessPendingCommand(tR);
        }

        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            try
            {
                // Time to prepare for the z-coupling problem of the NmeaConnection
                NmeaConnection.Authenticated += new NmeaConnection.AuthenticatedHandler(OnLogin);

                // Order matters: parser 1 runs first, and if it decodes anything it disables
                // parsers 2-4, so they skip this same chunk. Likewise, parser 4 runs before 2 and
                // 3.
                if (m_bUseParser1)
                {
                    m_FromDeviceOne(arrData);
                    // The picture processor sees the raw chunk only while the connection is still
                    // alive after parser 1 has handled it.
                    if (!NmeaConnection.IsDisposed())
                        m_ProcessPictureDeviceOne(arrData);
                }

                if (m_bUseParser4)
                    m_FromDeviceFour(arrData);

                if (m_bUseParser2)
                    m_FromDeviceTwo(arrData);

                if (m_bUseParser3)
                    m_FromDeviceThree(arrData);
            }
            finally
            {
                // Removing a new delegate for the same instance method detaches the one added
                // above, so handlers do not pile up across calls.
                NmeaConnection.Authenticated -= new NmeaConnection.AuthenticatedHandler(OnLogin);
            }
        }

        public override string StringID
        {
            get
            {
                return "BelroVel";
            }
        }

        private void m_FromDeviceOne(byte[] arrData)
        {
            m_parser1.Write(arrData);


            BelroVelSentence tSen;

            while ((tSen = m_parser1.NextSentence()) != null)
            {
                // Default to parser 1, but if any attempt to parse report from other vendors - we change parsers
                m_bUseParser2 = false;
                m_bUseParser3 = false;
                m_bUseParser4 = false;

                BelroVelBase tBas = BelroVelParser.CreateBase(tSen);

                

                // Login is attempted only when the sentence decoded into a known report. When
                // PoolLogin returns true the method returns, leaving any remaining sentences in
                // parser 1's buffer for the next chunk.
                if (tBas!=null && PoolLogin(tSen.ToByteArray(), tBas.ID))
                    return; 
                // Device type status is recorded only when the connection's device definition is a
                // BelroVelDeviceDefinition.
                BelroVelDeviceDefinition belroVelDD = NmeaConnection.Device.DeviceDefinition as BelroVelDeviceDefinition;

                if(belroVelDD!=null && tBas != null)
                    belroVelDD.AddDeviceTypeStatus(tSen, tBas.Status);

                if (tBas != null)
                    ToWelmeRel(tBas.TrackPoint, tBas.Status);

                // Process any pending command (By checking the the Id of the unit in tBad with the ID of oldest pending command)
                ProcessPendingCommand(tSen);
            }
        }

        private void m_FromDeviceTwo(byte[] arrData)
        {
            m_parser2.Write(arrData);

            BelroVel2Sentence tSen;

            while ((tSen = m_parser2.NextSentence() as BelroVel2Sentence) != null)
            {
                // Default to parser 2, but if any attempt to parse report from other vendors - we change parsers
                m_bUseParser1 = false;
                m_bUseParser3 = false;
                m_bUseParser4 = false;

                // Parser 2 logs in with the sentence's own ID before creating the report, so even
                // a sentence that yields no report can log in.
                if (PoolLogin(tSen.ToByteArray(), tSen.ID))
                    return;

                BelroVel2Base tBas = BelroVel2Parser.CreateBase(tSen);

                if (tBas != null)
                    ToWelmeRel(tBas.TrackPoint, tBas.Status);

                ProcessPendingCommand(tSen);
            }
        }

        private void m_FromDeviceThree(byte[] arrData)
        {
            m_parser3.Write(arrData);

            BelroVel3Sentence tSen;

            while ((tSen = m_parser3.NextSentence() as BelroVel3Sentence) != null)
            {
                // Default to parser 3, but if any attempt to parse report from other vendors - we change parsers
                m_bUseParser1 = false;
                m_bUseParser2 = false;
                m_bUseParser4 = false;

                BelroVelBase tBase = BelroVel3Parser.CreateBase(tSen);

                if (tBase!=null && PoolLogin(tSen.ToByteArray(), tBase.ID))
                    return;

                if (tBase != null)
                    ToWelmeRel(tBase.TrackPoint, tBase.Status);

                ProcessPendingCommand(tSen);
            }
        }

        /// <summary>
        /// The first call loads WelmeRel.Camera and then tries to create the
        /// BelroVelPictureProcessor type. Any failure leaves the processor null for the life of
        /// this protocol.
        /// </summary>
        private void m_ProcessPictureDeviceOne(byte[] arrData)
        {
            if (!m_bTriedToLoadPictureProcessor)
            {
                m_bTriedToLoadPictureProcessor = true;

                try
                {
                    string strCameraAssembly = "WelmeRel.BelroVel.Camera";
                    System.Reflection.Assembly.Load("WelmeRel.Camera");
                    System.Reflection.Assembly asmCamera = System.Reflection.Assembly.Load(strCameraAssembly);
                    Type cameraType = asmCamera.GetType(strCameraAssembly + ".BelroVelPictureProcessor");

                    m_pictureProcessor = Activator.CreateInstance(cameraType, new object[] { NmeaConnection }) as ITZonePictureProcessor;
                }
                catch (Exception)
                {
                    // Probably not included in build
                }
            }

            if (m_pictureProcessor != null)
            {
                // A chunk that the processor accepts as picture data also disables parsers 2-4.
                if (m_pictureProcessor.PictureFromDevice(arrData))
                {
                    m_bUseParser2 = false;
                    m_bUseParser3 = false;
                    m_bUseParser4 = false;
                }
            }
        }

        /// <summary>
        /// Only GPRS and picture reports are logged in and forwarded; any other report type only
        /// reaches ProcessPendingCommand.
        /// </summary>
        private void m_FromDeviceFour(byte[] arrData)
        {
            m_parser4.Write(arrData);

            BelroVel4ReportBase report;

            while ((report = m_parser4.NextReport()) != null)
            {
                // Default to parser 4, but if any attempt to parse report from other vendors - we change parsers
                m_bUseParser1 = false;
                m_bUseParser2 = false;
                m_bUseParser3 = false;

				if (report is BelroVel4ReportGPRS)
				{
					// Login uses the whole raw chunk and the unit ID held by parser 4, not the
					// report's own bytes.
					if (PoolLogin(arrData, m_parser4.UnitID))
					{
						return;
					}

					if (report != null)
					{
						ToWelmeRel(report.TrackPoint, report.Status);
					}
				}
				else if (report is BelroVel4ReportPicture)
				{
					if (!NmeaConnection.IsDisposed())
					{
						if (PoolLogin(arrData, m_parser4.UnitID))
						{
							return;
						}

						// Same one-time lazy load as the parser 1 picture processor, but for the
						// binary processor type.
						if (!triedToLoadPictureProcessorBin)
						{
							triedToLoadPictureProcessorBin = true;
							try
							{

								string strCameraAssembly = "WelmeRel.BelroVel.Camera";
								System.Reflection.Assembly.Load("WelmeRel.Camera");
								System.Reflection.Assembly asmCamera = System.Reflection.Assembly.Load(strCameraAssembly);
								Type cameraType = asmCamera.GetType(strCameraAssembly + ".BelroVelPictureProcessorBin");

								m_pictureProcessorBin = Activator.CreateInstance(cameraType, new object[] { NmeaConnection }) as ITZonePictureProcessorBin;
							}
							catch (Exception)
							{
								// Probably not included in build
							}
						}

						if (m_pictureProcessorBin != null)
						{
							m_pictureProcessorBin.PictureFromDevice((BelroVel4ReportPicture)report);
						}
					}
				}

                ProcessPendingCommand(report);
            }
        }
        /// <summary>
        /// Clears every parser buffer and any loaded picture processor, whichever parser is active.
        /// </summary>
        void IPoolParser.Reset()
        {
            m_parser1.Reset();
            m_parser2.Reset();
            m_parser3.Reset();
            m_parser4.Reset();

            if (m_pictureProcessor != null)
                m_pictureProcessor.Reset();

            if (m_pictureProcessorBin != null)
                m_pictureProcessorBin.Reset();
        }

        /// <summary>
        /// Returns the buffer of the first enabled parser in the order 1, 2, 3, 4, which differs
        /// from the order TranslateFromDevice tries them; returns null if every flag is false.
        /// </summary>
        byte[] IPoolParser.ReadBuffer()
        {
            if (m_bUseParser1)
                return m_parser1.ReadBuffer();
            else if (m_bUseParser2)
                return m_parser2.ReadBuffer();
            else if (m_bUseParser3)
                return m_parser3.ReadBuffer();
            else if (m_bUseParser4)
                return m_parser4.ReadBuffer();
            else
                return null;
        }

        /// <summary>
        /// Routes to the same parser that ReadBuffer would pick, and returns 0 if none is enabled.
        /// </summary>
        int IPoolParser.Write(byte[] arrData)
        {
            if (m_bUseParser1)
                return m_parser1.Write(arrData);
            else if (m_bUseParser2)
                return m_parser2.Write(arrData);
            else if (m_bUseParser3)
                return m_parser3.Write(arrData);
            else if (m_bUseParser4)
                return m_parser4.Write(arrData);
            else
                return 0;
        }

        /// <summary>
        /// The protocol acts as its own pool parser, so buffer reads and writes follow the
        /// active-parser flags.
        /// </summary>
        public override Privitix.Nmea.IPoolParser PoolParser
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Stores the UTC login time as a 12-digit yyMMddHHmmss string under the BelroVel.LoginTime
        /// key, formatted with the invariant culture.
        /// </summary>
        protected void OnLogin(NmeaConnection nmeaConn)
        {
            nmeaConn.SetCustomObject("BelroVel.LoginTime", DateTime.UtcNow.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture));
        }

    }
}

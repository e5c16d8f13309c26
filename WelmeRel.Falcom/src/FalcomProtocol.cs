/*
 * Turns Falcom device traffic into WelmeRel track data through two entry points. Provider messages
 * are logged in by client address, and raw byte streams are logged in through the pool by the IMEI
 * in each sentence. Both paths feed bytes into one shared FalcomParser and drain each available
 * sentence. They turn each sentence into a FalcomBase and pass every queued track point with its
 * status to ToWelmeRel, then handle pending commands.
 */
using Privitix.Nmea;
using WelmeRel.Online.Net;
using Privitix.Message;
using NLog;
using System.Text;
using WelmeRel.Online.Command;

namespace WelmeRel.Falcom
{
    public class FalcomProtocol : PoolProtocol
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private FalcomParser m_parser = new FalcomParser();

        public FalcomProtocol(NmeaConnection conn)
            : base(conn)
        {
        }

        public override void TranslateFromDevice(ProviderMessage msg)
        {
            // This path logs in by MSISDN using the message's client address, unlike the byte
            // path, which logs in by IMEI.
            NmeaConnection.Login("MSISDN", msg.ClientAddress, null);

            m_parser.Write(msg.ToByteArray());

            FalcomSentence fs = null;

            // The as-cast yields null for any sentence that is not a FalcomSentence, and that null
            // ends the loop.
            while ((fs = m_parser.NextSentence() as FalcomSentence) != null)
            {
                FalcomBase fb = FalcomParser.CreateBase(fs);
                if (fb != null)
                    do
                    {
                        ToWelmeRel(fb.TrackPoint, fb.Status);
                    } while (fb.NextTrackPoint);
            }

            // Pending commands are handled once per provider message, after all of its sentences.
            ProcessPendingCommand(msg.Message);
        }

        public override void TranslateFromDevice(byte[] arrData, int iStart, int iLength)
        {
            // Only a buffer of exactly the six bytes "ping\r\n" is treated as a ping, and such a
            // buffer never reaches the parser.
            if (arrData.Length == 6 && (Encoding.ASCII.GetString(arrData) == "ping\r\n"))
            {
                // Some devices send streams of ping messages; each ping keeps the connection alive.

                NmeaConnection.KeepAlive();
                return;
            }

            m_parser.Write(arrData);

            FalcomSentence fs = null;

            while ((fs = m_parser.NextSentence() as FalcomSentence) != null)
            {
                FalcomBase fb = FalcomParser.CreateBase(fs);

                if (fb != null)
                {
                    // Logs in by the IMEI from the sentence; when the login went to another
                    // pooled connection, the rest of the buffered sentences are left to it.
                    if (PoolLogin(fs.ToByteArray(), fb.IMEI))
                        return; // no need to do anything else.

                    do
                    {
                        ToWelmeRel(fb.TrackPoint, fb.Status);
                    } while (fb.NextTrackPoint);
                }

                // This runs for every sentence, including those CreateBase returned null for.
                ProcessPendingCommand(fs);
            }
        }

        public override string StringID
        {
            get { return "Falcom"; }
        }

        public override IPoolParser PoolParser
        {
            get
            {
                // This returns the same parser instance that both TranslateFromDevice overloads
                // write into.
                return m_parser;
            }
        }

    }
}

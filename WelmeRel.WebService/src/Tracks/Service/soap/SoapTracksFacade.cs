/*
 * Supplies TracksFacade with a session ID decrypted from the encrypted string passed to the
 * constructor, and forwards each FRCMD command to WelmeRelClientTrust.Execute.
 */
using Privitix.Nmea;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Services.Tracks;

namespace WelmeRel.Tracks.Service.soap
{
    public class SoapTracksFacade : WelmeRel.Online.Services.Tracks.TracksFacade
    {
        private readonly int m_iSessionID;

        public SoapTracksFacade(string strEncryptedSessionID)
        {
            // DecryptID runs only here, so GetSessionID returns the stored result without
            // decrypting again.
            m_iSessionID = Privitix.DAO.DAOBase.DecryptID(strEncryptedSessionID);
        }

        protected override int GetSessionID
        {
            get { return m_iSessionID; }
        }

        protected override void SendCommand(FRCMD cmd)
        {
            WelmeRelClientTrust.Execute(cmd);
        }

    }
}

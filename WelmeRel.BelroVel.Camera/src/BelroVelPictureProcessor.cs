/*
 * Turns raw device bytes into stored picture chunks for the text picture protocol.
 * PictureFromDevice writes the bytes into a parser held as a field and drains each sentence it
 * returns. For each picture packet it builds a picture ID from the connection's stored login time
 * plus the picture number. A header packet first stores its fix in the owner's life track, then
 * creates the picture record and saves its chunk; other packets only save their chunk under the
 * same ID. Each handled picture packet is then passed to ProcessPendingCommand.
 */
#region Using Directives

using System;
using WelmeRel.Online.Net;
using WelmeRel.Camera;
using WelmeRel_Shared;
using Privitix.Nmea;
using NLog;
using WelmeRel.BelroVel.Camera;
using WelmeRel.Tracks;
using Privitix.Geo;
using System.Globalization;

#endregion

namespace WelmeRel.BelroVel.Camera
{
    public class BelroVelPictureProcessor : BelroVelProtocol, ITZonePictureProcessor
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private BelroVelPictureParser m_parser = new BelroVelPictureParser();

        public BelroVelPictureProcessor(NmeaConnection conn)
            : base(conn)
        {
        }

        public override IPoolParser PoolParser { get { return m_parser; } }

        public bool PictureFromDevice(byte[] arrData)
        {
            // Becomes true as soon as any picture packet is seen in this call, even if no chunk
            // ends up saved.
            bool bPicturePacket = false;

            m_parser.Write(arrData);

            Sentence sentence = null;

            while ((sentence = m_parser.NextSentence()) != null)
            {
                BelroVelPictureBase picBase = null;

                if (BelroVelPictureBase.IsPictureBase(sentence))
                {
                    bPicturePacket = true;

                    picBase = new BelroVelPictureBase(sentence);

                    // When PoolLogin returns true, the call returns at once, so this packet is not
                    // stored and no later sentence is handled in this loop.
                    if (base.PoolLogin(arrData, picBase.IMEI))
                        return bPicturePacket;
                }

                // The parser also returns the text reports of the stream; only picture chunks are stored.
                if (picBase == null)
                    continue;

                try
                {
                    // The picture number was parsed as an int, so a field of "00042" becomes "42";
                    // with a login time value L, the ID is "L_42".
                    string strPictureID = m_GetUniquePictureID(picBase.PictureNumber.ToString(CultureInfo.InvariantCulture));

                    if (BelroVelPictureHeaderData.IsPictureHeaderData(sentence))
                    {
                        BelroVelPictureHeaderData pichd = new BelroVelPictureHeaderData(sentence);

                        long? lTrackDataID = null;

                        // Only a valid fix is recorded; an all-zero position leaves the track data
                        // ID null in the picture record.
                        if (pichd.Trackpoint.Valid)
                        {
                            TrackRecorder tr = NmeaConnection.Device.DeviceOwner.LifeTrackRecorder;

                            tr.AddTrackPoint(pichd.Trackpoint, true);
                            tr.Update();

                            lTrackDataID = tr.LastAddedTrackDataID;

                            if (lTrackDataID.Value <= 0)
                            {
                                // if the packet should have a track point with a valid position, we have for some reason failed
                                throw new InvalidOperationException("Could not save trackdata for BelroVel picture packet");
                            }
                        }

                        SavePicture sp = new SavePicture();

                        sp.NewPicture(strPictureID, NmeaConnection.Device.ID, pichd.Trackpoint.UTC,
                            lTrackDataID, pichd.TotalPackets, -1, null);

                        // The header's own payload is saved as a chunk, using the header's
                        // sequence number.
                        sp.SavePictureData(strPictureID, NmeaConnection.Device.ID, pichd.SequenceNumber, pichd.PictureData);
                    }
                    else if (BelroVelPictureData.IsPictureData(sentence))
                    {
                        BelroVelPictureData pid = new BelroVelPictureData(sentence);

                        SavePicture sp = new SavePicture();
                        sp.SavePictureData(strPictureID, NmeaConnection.Device.ID, pid.SequenceNumber, pid.PictureData);
                    }
                }
                catch (Exception ex)
                {
                    // A failure is logged and rethrown, so the remaining sentences of this call
                    // are not handled and the pending command is not updated for this packet.
                    m_nlog.ErrorException("Error occured while processing Belrovel picture packets", ex);
                    throw;
                }

                // This is reached only for picture packets that were stored without error.
                ProcessPendingCommand(sentence);
            }

            return bPicturePacket;
        }

        private string m_GetUniquePictureID(string strPictureID)
        {
            // we use the login time because that is the only identification we have now that can be unique
            string strLoginTime = NmeaConnection.GetCustomObject("BelroVel.LoginTime") as string;

            // A missing login time stops processing, since the ID would then have no
            // distinguishing prefix.
            if (string.IsNullOrEmpty(strLoginTime))
            {
                throw new InvalidOperationException("Could not generate a unique BelroVel picture id");
            }

            return strLoginTime + "_" + strPictureID;
        }
    }
}

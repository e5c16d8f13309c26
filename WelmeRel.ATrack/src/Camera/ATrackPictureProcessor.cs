/*
 * Stores one decoded camera package for the device behind a connection. The picture is keyed by
 * its RTC formatted with the invariant sortable pattern, so all packages of one picture must carry
 * the same RTC. Package 1 creates the picture record with the package count and the nearest known
 * track position. Every package, including the first, then has its bytes saved under that key.
 */
using WelmeRel.Camera;
using System;
using System.Collections.Generic;
using System.Globalization;

using Privitix.DAO;
using Privitix.Geo;

using WelmeRel.Online.Net;
using WelmeRel.Tracks;
using NLog;


namespace WelmeRel.ATrack.Camera
{
    public class ATrackPictureProcessor
    {
        private static readonly Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public void Process(ATrackBinaryPictureData picturePackage, NmeaConnection conn)
        {
            if (picturePackage == null)
            {
                throw new ArgumentNullException("Picture package is null.");
            }
            if (conn == null)
            {
                throw new ArgumentNullException("Connection is null.");
            }

            // Save data
            ISavePicture picWriter = new SavePicture();
            String pictureId = picturePackage.RTC.ToString("s", CultureInfo.InvariantCulture);
            int iDeviceID = conn.Device.ID;
            if (picturePackage.PackageIndex == 1)
            {
                //new picture
                long? pos = null;
                TrackPoint tp = m_ResolvePosition(conn.Device.DeviceOwnerID, picturePackage.RTC);
                if (tp != null)
                {
                    pos = tp.ID;
                }

                picWriter.NewPicture(picturePackage.RTC.ToString("s", CultureInfo.InvariantCulture),
                    iDeviceID,
                    picturePackage.RTC, pos,
                    picturePackage.TotalPackages,
                    0, null);
            }

            //Save it
            try
            {
                picWriter.SavePictureData(pictureId, iDeviceID, picturePackage.PackageIndex, picturePackage.PictureData);
            }
            catch (InvalidOperationException ex)
            {
                // Only the missing-picture and wrong-order failures are logged with a hex dump and
                // reported as a connection error. Any other InvalidOperationException propagates.
                if (ex.Message.Contains("Picture data does not exist") || ex.Message.Contains("wrong order"))
                {
                    m_nlog.Error(ex.Message + " " + picturePackage.MessageAsHexString);
                    conn.TriggerConnectionError(ex);
                }
                else
                { throw; }
            }
        }

        /// <summary>
        /// Returns the owner's track point nearest to dt within two minutes either side, or null if
        /// there is none. A point 20 seconds away beats one 50 seconds away, and on equal distance
        /// the first point read is kept.
        /// </summary>
        private TrackPoint m_ResolvePosition(int iOwnerID, DateTime dt)
        {
            TrackPoint tpResult = null;

            TrackInfoReader readInfo = new TrackInfoReader();
            List<TrackInfoBag> listInfo = new List<TrackInfoBag>(readInfo.GetTrackInfoByUser(iOwnerID,
                dt.AddMinutes(-2.0), dt.AddMinutes(2.0)));

            foreach (TrackInfoBag tib in listInfo)
            {
                TrackDataReader readData = new TrackDataReader();
                foreach (TrackPoint tp in readData.GetTrackDataByTrackInfoId(tib.ID, dt.AddMinutes(-2), dt.AddMinutes(2), true))
                {
                    if (tpResult == null)
                    { tpResult = tp; }
                    else
                    {
                        if (Math.Abs((dt - tp.UTC).TotalSeconds) <
                            Math.Abs((dt - tpResult.UTC).TotalSeconds))
                        { tpResult = tp; }
                    }
                }
            }
            return tpResult;
        }
    }
}

/*
 * Stores picture chunks that arrive as already decoded binary picture reports. Each report is
 * keyed by the connection's login time plus the report's picture serial number. The chunk with
 * picture number 1 also creates the picture record, and each chunk is saved under that ID.
 * Failures are logged and rethrown to the caller.
 */
using System;
using WelmeRel.Online.Net;
using WelmeRel.Camera;
using WelmeRel_Shared;
using Privitix.Nmea;
using NLog;
using WelmeRel.BelroVel.Camera;
using WelmeRel.Tracks;
using Privitix.Geo;
using Privitix.Reflection;
using Privitix.Text;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online;

namespace WelmeRel.BelroVel.Camera
{
    public class BelroVelPictureProcessorBin : BelroVelProtocol, ITZonePictureProcessorBin
    {
        private static Logger nlog = LogManager.GetCurrentClassLogger();

        public BelroVelPictureProcessorBin(NmeaConnection conn)
            : base(conn)
        {
        }

        public void PictureFromDevice(BelroVel4ReportPicture pictureReport)
        {
            try
            {
                // we use the login time because that is the only identification we have now that can be unique
                string strLoginTime = NmeaConnection.GetCustomObject("BelroVel.LoginTime") as string;

                if (string.IsNullOrEmpty(strLoginTime))
                {
                    throw new InvalidOperationException("Could not generate a unique BelroVel picture id");
                }

                string strPictureID = strLoginTime + "_" + pictureReport.PictureSerialNumber;

                // The report's track point is passed to ToWelmeRel before saving, but no track
                // data ID is linked: NewPicture receives null for it.
                ToWelmeRel(pictureReport.TrackPoint);

                SavePicture sp = new SavePicture();

                // Here PictureSerialNumber identifies the picture and PictureNumber serves as the
                // chunk index, so chunk 1 opens the record and is then also saved as chunk 1
                // below.
                if (pictureReport.PictureNumber == 1)
                {
                    sp.NewPicture(strPictureID, NmeaConnection.Device.ID,
                        pictureReport.TrackPoint.UTC, null, pictureReport.TotalPackets, -1, null);
                }

                sp.SavePictureData(strPictureID, NmeaConnection.Device.ID,
                    pictureReport.PictureNumber, pictureReport.PictureData);
            }
            catch(Exception ex)
            {
                nlog.ErrorException("Error occured while processing Belrovel picture packets", ex);
                throw;
            }
        }
    }
}

using System;

using WelmeRel.Camera.DAO;

using NLog;

namespace WelmeRel.Camera
{
    /// <summary>
    /// Writes device pictures to camera_picture (one row a picture) and camera_picture_data (one
    /// row a package).
    /// </summary>
    public class SavePicture : ISavePicture
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A picture sent again with the same ID and device replaces the earlier one and its
        /// packages. The new row counts from zero received packages.
        /// </summary>
        public void NewPicture(string strPictureID, int iDeviceID, DateTime dtPictureUTC, long? lTrackDataID,
            int iTotalPackages, int iCameraPort, string strPictureName)
        {
            if (strPictureID == null)
            {
                throw new ArgumentNullException("strPictureID");
            }

            PictureWriterDAO writer = new PictureWriterDAO();
            PictureInfo info = new PictureReaderDAO().GetPicture(strPictureID, iDeviceID);
            if (info != null)
            {
                m_nlog.Info("Picture {0} of device {1} is sent again, the earlier one is replaced", strPictureID, iDeviceID);
                writer.DeletePicture(info.ID);
            }
            writer.InsertPicture(strPictureID, iDeviceID, dtPictureUTC, lTrackDataID, iTotalPackages, iCameraPort, strPictureName);
        }

        /// <summary>
        /// Packages must come in order from 1. The index has to be one past the received count and,
        /// when the total is above 0, not past the total. With 2 of 5 received, only package 3 is
        /// taken.
        /// </summary>
        public void SavePictureData(string strPictureID, int iDeviceID, int iPackageIndex, byte[] arrData)
        {
            if (arrData == null)
            {
                throw new ArgumentNullException("arrData");
            }

            PictureInfo info = new PictureReaderDAO().GetPicture(strPictureID, iDeviceID);
            if (info == null)
            {
                throw new InvalidOperationException(string.Format("Picture data does not exist: picture '{0}' of device {1} was not started",
                    strPictureID, iDeviceID));
            }
            if (iPackageIndex != info.ReceivedPackages + 1 || (info.TotalPackages > 0 && iPackageIndex > info.TotalPackages))
            {
                throw new InvalidOperationException(string.Format("Package {0} of picture '{1}' of device {2} came in wrong order, expected package {3} of {4}",
                    iPackageIndex, strPictureID, iDeviceID, info.ReceivedPackages + 1, info.TotalPackages));
            }

            PictureWriterDAO writer = new PictureWriterDAO();
            // The count moves only from the value read, so of two writers of one package one fails.
            if (!writer.SetReceivedPackages(info.ID, info.ReceivedPackages, iPackageIndex))
            {
                throw new InvalidOperationException(string.Format("Package {0} of picture '{1}' of device {2} came in wrong order, it was stored already",
                    iPackageIndex, strPictureID, iDeviceID));
            }
            // The data row is written only after the count moved, so a rejected duplicate stores
            // no data.
            writer.InsertPictureData(info.ID, iPackageIndex, arrData);
        }
    }
}

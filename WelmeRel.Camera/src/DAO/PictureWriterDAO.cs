using System;

using Privitix.DAO;

namespace WelmeRel.Camera.DAO
{
    /// <summary>
    /// Writes camera_picture and camera_picture_data.
    /// </summary>
    public class PictureWriterDAO : DAOBase
    {
        public PictureWriterDAO()
            : base(null)
        {
        }

        /// <summary>
        /// A new picture starts with received_packages 0 and created set to the current UTC time.
        /// </summary>
        public void InsertPicture(string strPictureID, int iDeviceID, DateTime dtPictureUTC, long? lTrackDataID,
            int iTotalPackages, int iCameraPort, string strPictureName)
        {
            ExecuteNonQuery("INSERT INTO camera_picture (picture_id, device_id, picture_time_stamp, track_data_id, total_packages, received_packages, camera_port, picture_name, created) " +
                "VALUES (?, ?, ?, ?, ?, 0, ?, ?, ?)",
                strPictureID, iDeviceID, dtPictureUTC, lTrackDataID, iTotalPackages, iCameraPort, strPictureName, DateTime.UtcNow);
        }

        public void DeletePicture(int iPictureRowID)
        {
            // Package rows are deleted before their picture row, so none are left without a
            // picture.
            ExecuteNonQuery("DELETE FROM camera_picture_data WHERE camera_picture_id = ?", iPictureRowID);
            ExecuteNonQuery("DELETE FROM camera_picture WHERE camera_picture_id = ?", iPictureRowID);
        }

        /// <summary>
        /// Sets the count of received packages when it is still iOldCount; false when it was not.
        /// </summary>
        public bool SetReceivedPackages(int iPictureRowID, int iOldCount, int iNewCount)
        {
            // Compare-and-set: the WHERE on the old count matches no row once another writer has
            // moved it. For example, 3 to 4 succeeds once, and a second call with old count 3
            // returns false.
            return ExecuteNonQuery("UPDATE camera_picture SET received_packages = ? WHERE camera_picture_id = ? AND received_packages = ?",
                iNewCount, iPictureRowID, iOldCount) > 0;
        }

        public void InsertPictureData(int iPictureRowID, int iPackageIndex, byte[] arrData)
        {
            ExecuteNonQuery("INSERT INTO camera_picture_data (camera_picture_id, package_index, data) VALUES (?, ?, ?)",
                iPictureRowID, iPackageIndex, arrData);
        }
    }
}

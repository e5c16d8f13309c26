using System.Data;

using Privitix.DAO;

namespace WelmeRel.Camera.DAO
{
    /// <summary>
    /// Reads pictures from camera_picture.
    /// </summary>
    public class PictureReaderDAO : DAOReaderBase
    {
        private string m_strSQL = null;

        /// <summary>
        /// The picture strPictureID of the device, or null when there is none.
        /// </summary>
        public PictureInfo GetPicture(string strPictureID, int iDeviceID)
        {
            PictureInfo info = null;
            m_strSQL = "SELECT camera_picture_id, total_packages, received_packages FROM camera_picture WHERE device_id = ? AND picture_id = ?";
            foreach (IDataReader reader in Execute(iDeviceID, strPictureID))
            {
                if (info == null)
                {
                    info = new PictureInfo(GetInteger("camera_picture_id"), GetInteger("total_packages"), GetInteger("received_packages"));
                }
            }
            return info;
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}

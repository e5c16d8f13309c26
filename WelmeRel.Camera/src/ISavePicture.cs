using System;

namespace WelmeRel.Camera
{
    /// <summary>
    /// Stores a picture that a device sends in numbered packages: NewPicture opens it, then
    /// SavePictureData adds the packages 1, 2, ... in order.
    /// </summary>
    public interface ISavePicture
    {
        /// <summary>
        /// Opens the picture strPictureID of the device, replacing an earlier picture of the same
        /// ID (a picture sent again from its first package).
        /// </summary>
        void NewPicture(string strPictureID, int iDeviceID, DateTime dtPictureUTC, long? lTrackDataID,
            int iTotalPackages, int iCameraPort, string strPictureName);

        /// <summary>
        /// Adds package iPackageIndex (1-based) of the picture. Throws InvalidOperationException
        /// when the picture was not opened ("Picture data does not exist") or the package is not
        /// the next one ("wrong order").
        /// </summary>
        void SavePictureData(string strPictureID, int iDeviceID, int iPackageIndex, byte[] arrData);
    }
}

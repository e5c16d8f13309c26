namespace WelmeRel.Camera.DAO
{
    /// <summary>
    /// The stored state of one picture: its row ID and how many of its packages came.
    /// </summary>
    public class PictureInfo
    {
        public PictureInfo(int iID, int iTotalPackages, int iReceivedPackages)
        {
            ID = iID;
            TotalPackages = iTotalPackages;
            ReceivedPackages = iReceivedPackages;
        }

        public int ID { get; private set; }

        public int TotalPackages { get; private set; }

        public int ReceivedPackages { get; private set; }
    }
}

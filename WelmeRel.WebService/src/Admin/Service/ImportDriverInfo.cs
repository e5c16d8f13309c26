/*
 * Holds a single settable DriverID string, which stays null until assigned.
 */
namespace WelmeRel.Admin.Service
{
    public class ImportDriverInfo
    {
        string _driverID = null;
        public string DriverID { get { return _driverID; } set { _driverID = value;  } }
    }
}

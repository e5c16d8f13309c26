/*
 * Holds one user record being imported: profile text, a checked marker colour, expected fuel
 * consumption, driver details, three device slots, and string-keyed custom fields and
 * accumulators. The constructor creates the driver and device objects up front so nested values
 * can be filled in straight away, and the two dictionaries exist from field initialisation. Name
 * falls back to Username, and a record counts as valid on Username alone. Import problems are
 * reported through UserImportException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Configuration;
using System.Data.SqlClient;

using NLog;
using WelmeRel.Import;

namespace WelmeRel.Admin.Service
{
    public class ImportUser
    {
        private string _username;
        private string _markerColor;
        private string _name;
        private string _phonenr;
        private string _surname;
        private string _email;
        private string _description;
        private double? _dblExpectedFuelConsumption;
        private ImportDriverInfo _driver;
        private ImportUserDevice _dev1;
        private ImportUserDevice _dev2;
        private ImportUserDevice _dev3;
        /// <summary>
        /// Created here and exposed only through getters, so callers add entries to these same
        /// instances; they cannot be swapped out.
        /// </summary>
        private Dictionary<string, string> _dctCustomFields = new Dictionary<string, string>();
        private Dictionary<string, ImportAccumulator> _dctAccumulators = new Dictionary<string, ImportAccumulator>();


        /// <summary>
        /// Creating these here lets an importer write values such as Device2.IMEI without first
        /// checking for an empty slot.
        /// </summary>
        public ImportUser()
        {
            this.Device1 = new ImportUserDevice();
            this.Device2 = new ImportUserDevice();
            this.Device3 = new ImportUserDevice();
            this.DriverInfo = new ImportDriverInfo();
        }

        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }
        public string Name
        {
            // A null or empty name falls back to Username, so a record with Username "u1" and no
            // Name gives "u1".
            get { if (string.IsNullOrEmpty(_name)) { return Username; } else return _name; }
            set { _name = value; }
        }
        public string PhoneNumber
        {
            get { return _phonenr; }
            set { _phonenr = value; }
        }
        public string Surname
        {
            get { return _surname; }
            set { _surname = value; }
        }

        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public double? ExpectedFuelConsumption
        {
            get { return _dblExpectedFuelConsumption; }
            set { _dblExpectedFuelConsumption = value; }
        }
        
        public string MarkerColor
        {
            get { return _markerColor; }
            // Takes only six characters made of three hex pairs, for example "FF8800"; "FF880" or
            // "GG0000" is dropped without error and the earlier colour stays. The parsed value in
            // n is discarded, since only success matters.
            set {
                int n;
                if (value.Length == 6 && int.TryParse(value.Substring(0, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out n) &&
                    int.TryParse(value.Substring(2, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out n) &&
                    int.TryParse(value.Substring(4, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out n))
                {
                    _markerColor = value;
                }
            }
        }


        public ImportDriverInfo DriverInfo
        {
            get { return _driver; }
            // Private, so only the constructor assigns the driver object; callers change its
            // contents instead.
            private set { _driver = value; }
        }

        /// <summary>
        /// A record is valid when Username is non-empty; Name alone is not enough.
        /// </summary>
        public bool Valid
        {
            get { return !string.IsNullOrEmpty(this.Username); }
        }

        public Dictionary<string, string> CustomFields
        {
            get { return _dctCustomFields; }
        }

        /// <summary>
        /// Public setters can replace the devices made in the constructor.
        /// </summary>
        public ImportUserDevice Device1 { get { return _dev1; } set { _dev1 = value; } }
        public ImportUserDevice Device2 { get { return _dev2; } set { _dev2 = value; } }
        public ImportUserDevice Device3 { get { return _dev3; } set { _dev3 = value; } }

        public Dictionary<string, ImportAccumulator> Accumulators
        {
            get { return _dctAccumulators; }
        }
    }

    /// <summary>
    /// Plain pair of IMEI and phone number with no checks on either value.
    /// </summary>
    public class ImportUserDevice
    {
        private string _imei;
        private string _phoneno;

        public string IMEI
        {
            get { return _imei; }
            set { _imei = value; }
        }
        public string PhoneNumber
        {
            get { return _phoneno; }
            set { _phoneno = value; }
        }
    }

    #region Errors

    public class UserImportException : Exception
    {
        public UserImportException(string message) : base(message)
        {
            
        }
        /// <summary>
        /// Keeps the underlying exception as the inner exception.
        /// </summary>
        public UserImportException(string message, Exception ex) : base(message, ex)
        {
            
        }
    }
    #endregion
}

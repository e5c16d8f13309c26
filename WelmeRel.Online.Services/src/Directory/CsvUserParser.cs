/*
 * Turns a CSV stream into ImportUser records, one for each data row, using the cell grid from the
 * CsvParser base class with the first row as the header. Header names are lowercased and matched
 * either exactly or by prefix onto user fields, device IMEI and phone numbers, accumulator value,
 * datetime and factor, custom fields, and the driver ID, while unrecognised columns are ignored.
 * Any malformed row, header or value throws UserImportException, usually with a message taken from
 * the current session's locale, so one bad cell aborts the whole import. ImportAccumulator records
 * whether its value and its date were both assigned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Privitix.Directory;
using System.Globalization;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.CSV;
using System.Linq;

namespace WelmeRel.Online.Services.Directory
{
  /// <summary>
  /// One parsed CSV row; the constructor creates all three devices and the driver info up front so
  /// the parser can assign their properties without null checks.
  /// </summary>
  public class ImportUser
    {
        private Dictionary<string, string> _dctCustomFields = new Dictionary<string, string>();
        private Dictionary<string, ImportAccumulator> _dctAccumulators = new Dictionary<string,ImportAccumulator>();

        public ImportUser ()
        {
            Device1 = new ImportUserDevice();
            Device2 = new ImportUserDevice();
            Device3 = new ImportUserDevice();
            DriverInfo = new ImportDriverInfo();
        }

        public string Username { get; set; }

        private string _name;

        public string Name
        {
            get
            {
                // An empty or missing name falls back to Username, so a row without a name column
                // still has a display name.
                return string.IsNullOrEmpty(_name) ? Username : _name;
            }

            set
            {
                _name = value;
            }
        }

        public string Password { get; set; }
        public string PhoneNumber { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public string Description { get; set; }
        public double? ExpectedFuelConsumption { get; set; }

        private string _markerColor;

        public string MarkerColor
        {
            get
            {
                return _markerColor;
            }
            set
            {
                Int32 test;
                // Only six-character strings made of three hex pairs are kept, so "FF8000" passes
                // as 255, 128 and 0, while "#FF8000" has seven characters and is ignored, leaving
                // the previous colour.
                if (value.Length == 6 
                    && Int32.TryParse(value.Substring(0,2), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out test)
                    && Int32.TryParse(value.Substring(2,2), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out test)
                    && Int32.TryParse(value.Substring(4,2), System.Globalization.NumberStyles.HexNumber, System.Globalization.NumberFormatInfo.InvariantInfo, out test))
                {
                    _markerColor = value;
                }
            }
        }

        public ImportDriverInfo DriverInfo { get; private set; }

        public bool Valid
        {
            get
            {
                // Only Username is required, and Parse rejects the row when it is empty.
                return !string.IsNullOrEmpty(Username);
            }
        }

        /// <summary>
        /// The getter returns the live dictionary, so the parser adds entries to it directly.
        /// </summary>
        public Dictionary<string, string> CustomFields
        {
            get
            {
                return _dctCustomFields;
            }
        }

        public ImportUserDevice Device1 { get; set; }

        public ImportUserDevice Device2 { get; set; }

        public ImportUserDevice Device3 { get; set; }

        public Dictionary<string, ImportAccumulator> Accumulators
        {
            get
            {
                return _dctAccumulators;
            }
        }
    }

    public class ImportUserDevice
    {        
        public string IMEI { get; set; }
        public string PhoneNumber { get; set; }

       public ImportUserDevice()
        {            
        }
    }

    public class ImportAccumulator
    {
        /// <summary>
        /// Valid depends on whether each setter was called rather than on the stored values, so an
        /// explicit value of 0 still counts as set.
        /// </summary>
        private double _value;        
        private DateTime _dateTime;        
       
        public double Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                _valueSet = true;
            }
        }

        public DateTime DateTime
        {
            get
            {
                return _dateTime;
            }
            set
            {
                _dateTime = value;
                _dateSet = true;
            }
        }

        /// <summary>
        /// Optional, and not part of the Valid check.
        /// </summary>
        public double? Factor { get; set; }

        public bool Valid
        {
            get
            {
                return _valueSet && _dateSet;
            }
        }

        private bool _valueSet = false;
        private bool _dateSet = false;
    }

    public class ImportDriverInfo
    {
        public string DriverID { get; set; }
    }

    public class CsvUserParser: CsvParser<ImportUser>
    {
        public CsvUserParser (Stream stream) : base (stream)
        {            
        }

        public override List<ImportUser> Parse ()
        {
            List<ImportUser> lstUsers = new List<ImportUser>();

            var data = this.GetData();

            // An empty file or an empty header row is rejected before any user is built.
            if (data.Length == 0 || data[0].Length == 0)
            {
                string strError = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["CSV: Invalid format."];
                throw new UserImportException (string.Format(strError));
            }

            var strHeader = data[0];

            // Row 0 is the header, so data rows start at 1, and userIter + 1 reports them with the
            // header counted as row 1; data[1] is reported as 2.
            for (int userIter = 1; userIter < data.Length; userIter++)
            {
                var strUserData = data[userIter];

                // An empty data row aborts the import instead of being skipped.
                if (strUserData.Length == 0)
                {
                    string strError = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["CSV: Invalid format on line {0}."];
                    throw new UserImportException (string.Format(strError, userIter + 1));
                }

                ImportUser userImport = new ImportUser();

                for (int columnIter = 0; columnIter < strHeader.Length; columnIter++)
                {
                    // Lowercasing makes header matching case-insensitive, and the exact names are
                    // tested before the device, accumulator, customfield and driver prefixes.
                    var strVariable = strHeader[columnIter].ToLowerInvariant();

                    if (strVariable == "username")
                    {
                        userImport.Username = strUserData[columnIter];                        
                    }
                    else if (strVariable == "password")
                    {
                        userImport.Password = strUserData[columnIter];
                    }
                    else if (strVariable == "name")
                    {
                        userImport.Name = strUserData[columnIter];
                    }
                    else if (strVariable == "userphonenumber")
                    {
                        userImport.PhoneNumber = strUserData[columnIter];
                    }
                    else if (strVariable == "surname")
                    {
                        userImport.Surname = strUserData[columnIter];
                    }
                    else if (strVariable == "email")
                    {
                        userImport.Email = strUserData[columnIter];
                    }
                    else if (strVariable == "description")
                    {
                        userImport.Description = strUserData[columnIter];
                    }
                    else if (strVariable == "fuelconsumption")
                    {
                        try
                        {
                            // The invariant culture means "7.5" parses as 7.5 whatever the server
                            // locale is.
                            userImport.ExpectedFuelConsumption = Convert.ToDouble(strUserData[columnIter], CultureInfo.InvariantCulture);
                        }
                        catch (Exception e)
                        {
                            string strError = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Cannot Convert fuel consumption {0}"];
                            throw new UserImportException (string.Format(strError, strUserData[columnIter]), e);
                        }
                    }
                    else if (strVariable == "color")
                    {
                        userImport.MarkerColor = strUserData[columnIter];
                    }
                    else if (strVariable == "imei")
                    {
                        // The plain imei and phonenumber columns always fill Device1, while the
                        // numbered device columns below can address any of the three.
                        userImport.Device1.IMEI = strUserData[columnIter];
                    }
                    else if (strVariable == "phonenumber")
                    {
                        userImport.Device1.PhoneNumber = strUserData[columnIter];
                    }
                    else if (strVariable.StartsWith("device"))
                    {
                        // Device#  ===>  Device1
                        try
                        {
                            // Only the single character after "device" is read, so "device2.imei"
                            // selects property Device2 through reflection; a digit other than 1 to
                            // 3 finds no property and, like a non-digit, ends up in the catch as a
                            // UserImportException.
                            int iDevice = Convert.ToInt32(strVariable.Substring(6, 1));

                            if (strVariable.EndsWith("imei"))
                            {
                                ((ImportUserDevice)userImport.GetType().GetProperty("Device" + iDevice).GetValue(userImport, null)).IMEI = strUserData[columnIter];
                            }
                            else if (strVariable.EndsWith("phonenumber"))
                            {
                                ((ImportUserDevice)userImport.GetType().GetProperty("Device" + iDevice).GetValue(userImport, null)).PhoneNumber = strUserData[columnIter];
                            }
                        }
                        catch (Exception e)
                        {
                            string strError = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Cannot parse device number: {0}"];
                            throw new UserImportException(string.Format (strError, strVariable.Substring(6, 1)), e);
                        }
                    }                    
                    else if (strVariable.StartsWith("accumulator"))
                    {
                        // accumulator.NAME.value
                        // accumulator.NAME.datetime

                        if (strVariable.Contains("."))
                        {
                            // For "accumulator.fuel.value" the first dot is at 11 and the second
                            // at 16, which gives the name "fuel"; a header with only one dot
                            // leaves iLastDot at -1 and is rejected.
                            int iFirstDot = strVariable.IndexOf(".");
                            int iLastDot = strVariable.IndexOf(".", iFirstDot + 1);

                            if (iFirstDot < 0 || iLastDot <= iFirstDot)
                            {
                                string strError = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Accumulator format is invalid"];
                                throw new UserImportException(strError);
                            }

                            // The name is cut from the original header instead of the lowercased
                            // one, so Accumulators keys keep the header's casing.
                            var strAccumulardorName = strHeader[columnIter].Substring(iFirstDot + 1, iLastDot - iFirstDot - 1);

                            ImportAccumulator importAccumulator;

                            // Columns that share an accumulator name merge into one
                            // ImportAccumulator, which is how its value, datetime and factor
                            // columns combine.
                            if (userImport.Accumulators.TryGetValue(strAccumulardorName, out importAccumulator))
                            {
                                m_parseAccumulator(importAccumulator, strVariable, strUserData[columnIter]);
                            }
                            else
                            {
                                importAccumulator = new ImportAccumulator();
                                m_parseAccumulator(importAccumulator, strVariable, strUserData[columnIter]);                                
                                userImport.Accumulators.Add(strAccumulardorName, importAccumulator);
                            }
                        }
                    }
                    else if (strVariable.StartsWith("customfield"))
                    {
                        // CustomField.NAME Value
                        // CustomField.NAME.Type Value

                        int iDot = strVariable.IndexOf(".");

                        if (iDot > 0)
                        {
                            // Everything after the first dot becomes the name, so
                            // "CustomField.Plate.Type" yields "Plate.Type", and Add throws
                            // ArgumentException if two columns give the same name.
                            var strName = strHeader[columnIter].Substring(iDot + 1);

                                userImport.CustomFields.Add(strName, strUserData[columnIter]);
                        }
                        else
                        {
                            string strError = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Custom field requires a name"];
                            throw new UserImportException(strError);
                        }
                    }
                    else if (strVariable.StartsWith("driver"))
                    {
                        // Driver.ID Value

                        string[] nodes = strVariable.Split((".").ToCharArray());
                        // "driver.id" splits into "driver" and "id" and sets DriverID; any other
                        // sub-key, and a bare "driver" column, throws.
                        if (nodes.Length > 1)
                        {
                           if(nodes[1].Equals("id", StringComparison.InvariantCultureIgnoreCase))
                           {
                               userImport.DriverInfo.DriverID = strUserData[columnIter];      
                           }
                           else
                           {
                               throw new UserImportException(string.Format("Invalid driver setting: {0}", nodes[1]));                                 
                           }
                        }
                        else
                        {
                            throw new UserImportException(string.Format("Invalid driver setting: {0}", strVariable));                                             
                        }
                    }
                }

                // The username check runs only after every column is read, so a username column
                // anywhere in the header counts.
                if (!userImport.Valid)
                {
                    string strError = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Username is required"];
                    throw new UserImportException(strError);
                }

                lstUsers.Add(userImport);
            }

            return lstUsers;
        }

        /// <summary>
        /// Chooses the field by the suffix of the lowercased header; value and factor parse with
        /// the invariant culture, while datetime uses Convert.ToDateTime without a culture and so
        /// the current thread culture. Any other suffix leaves the accumulator unchanged. It
        /// returns the same instance it was given.
        /// </summary>
        private ImportAccumulator m_parseAccumulator(ImportAccumulator acc, string variableName, string value)
        {
            if (variableName.EndsWith("value"))
            {
                // Value - Double
                try
                {
                     acc.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    string strError = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Cannot Convert value {0}"];
                    throw new UserImportException(string.Format(strError, value), e);
                }
            }
            else if (variableName.EndsWith("datetime"))
            {
                // DateTime
                try
                {
                    acc.DateTime = Convert.ToDateTime (value);
                }
                catch (Exception e)
                {
                    string strError = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Cannot Convert date and time {0}"];
                    throw new UserImportException(string.Format(strError, value), e);
                }
            }
            else if (variableName.EndsWith("factor"))
            {
                try
                {
                    acc.Factor = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    string strError = Session.CurrentSession.Locale.Lang["VehicleTracker"].Server["Cannot Convert factor {0}"];
                    throw new UserImportException(string.Format(strError, value), e);
                }
            }

            return acc;
        }
    }
}

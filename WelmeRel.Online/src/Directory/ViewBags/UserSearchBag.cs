/*
 * Holds one user row for search results, filled once through the constructor and then serialized.
 * ApplicationNames, OriginalApplicationName and IsShared are not stored: each read recomputes them
 * from Applications, and their setters throw the value away. Applications must therefore be
 * non-null before any of those three is read, since they iterate or count it.
 */
using System;
using System.Linq;
using Privitix.Serialization;
using Privitix.Directory;
using System.Collections.Generic;
using Privitix.Web;

namespace WelmeRel.Online.Directory.ViewBags
{
    [Serialize]
    public class UserSearchBag  
    {
        /// <summary>
        /// bIsShared is handed to IsShared, whose setter ignores it, so sharing always reflects the
        /// size of applications rather than this argument.
        /// </summary>
        public UserSearchBag(int iID, string strUsername, string strName, string strDescription, string strEmail, string strPhoneNumber, string strDriverID, List<ApplicationBag> applications, int iOriginalApplicationID, bool bIsShared, bool bConsumesLicense, DateTime dtDeviceActivity, string strDevices, string strImeis, string strMSISDN)
        {
            ID = iID;
            Username = strUsername;
            Name = strName;
            Description = strDescription;
            Email = strEmail;
            PhoneNumber = strPhoneNumber;
            DriverID = strDriverID;
            Applications = applications;
            OriginalApplicationID = iOriginalApplicationID;
            IsShared = bIsShared;
            ConsumesLicense = bConsumesLicense;
            DeviceActivity = dtDeviceActivity;
            Devices = strDevices;
            this.imeis = strImeis;
            this.MSISDN = strMSISDN;
        }
        
        [Serialize("id")]
        public int ID { get; private set;}
        [Serialize]
        public string Username { get; private set; }
        [Serialize]
        public string Name { get; private set; }
        [Serialize]
        public string Description { get; private set; }
        [Serialize]
        public string Email { get; private set; }
        [Serialize]
        public string PhoneNumber { get; private set; }
        [Serialize]
        public string DriverID { get; private set; }
        [Serialize]
        public List<ApplicationBag> Applications { get; private set; }

        [Serialize]
        public string ApplicationNames
        {
            get
            {
                var retVal = new List<string>();

                foreach (ApplicationBag app in Applications)
                {
                    retVal.Add(app.Name);
                }

                // Applications named "Fleet" and "Admin" give "Fleet, Admin"; an empty list gives
                // an empty string.
                return string.Join(", ", retVal.ToArray());
            }
            set 
            {
            }
        }

        [Serialize]
        public string OriginalApplicationName 
        {
            get 
            {
                string retVal = string.Empty;

                // The loop does not stop at a match, so if several applications share the ID the
                // last one's name wins; no match leaves the empty string.
                foreach (ApplicationBag app in Applications)
                {
                    if (app.ID == OriginalApplicationID)
                    {
                        retVal = app.Name;
                    }
                }
                return retVal;
            }
            set 
            {
            }
        }

        /// <summary>
        /// OriginalApplicationName looks up its name by this ID. This property is not serialized
        /// itself and can be changed after construction.
        /// </summary>
        public int OriginalApplicationID { get; set; }
        
        [Serialize]
        public bool IsShared 
        {
            get 
            {
                // Two or more applications give true; one or none give false.
                return Applications.Count > 1;
            }
            private set 
            {
            }
        }

        [Serialize]
        public bool ConsumesLicense { get; set; }

        [Serialize]
        public DateTime DeviceActivity { get; private set; }

        [Serialize]
        public string Devices { get; private set; }

        [Serialize]
        public string imeis { get; private set; }

        [Serialize("MSISDN")]
        public string MSISDN { get; private set; }
    }
}

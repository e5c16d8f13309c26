/*
 * Holds the IMEI and phone number changes for one device. Each value is paired with a flag
 * recording whether it was ever assigned.
 */
using Privitix.DAO;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Batch.Bags
{
	/// <summary>
	/// Back containing info on a single device. Only attributes where 'was set' flag is true will be used for updates
	/// </summary>
	public class DeviceUpdateBag
    {
        string					_strDeviceIMEI;
        bool					_bContainsDeviceIMEI;
        string					_strDevicePhoneNumber;
        bool					_bContainsDevicePhoneNumber;

		public string Username
        {
        	get;
        	set;
        }

		public string DeviceIMEI
        {
        	get
            {
                return _strDeviceIMEI;
            }
        	// Any assignment sets the flag, even null or an unchanged value. Nothing resets it, so
        	// once set, ContainsDeviceIMEI stays true.
        	set
            {
                _bContainsDeviceIMEI = true;
                _strDeviceIMEI = value;
            }
        }

        /// <summary>
        /// This flag is what tells an unset IMEI apart from one that was assigned null.
        /// </summary>
        public bool ContainsDeviceIMEI
        {
            get
            {
                return _bContainsDeviceIMEI;
            }
        }

		public string DevicePhoneNumber
        {
        	get
            {
                return _strDevicePhoneNumber;
            }
        	// The flag behaves as it does for DeviceIMEI: any assignment sets
        	// ContainsDevicePhoneNumber for good.
        	set
            {
                _bContainsDevicePhoneNumber = true;
                _strDevicePhoneNumber = value;
            }

        }

        public bool ContainsDevicePhoneNumber
        {
            get
            {
                return _bContainsDevicePhoneNumber;
            }
        }
    }
}

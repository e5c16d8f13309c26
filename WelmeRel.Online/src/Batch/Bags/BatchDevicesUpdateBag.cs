/*
 * Holds one batch update request: a Username plus three DeviceUpdateBag slots that the constructor
 * creates up front, so no slot is ever null. Callers address devices by 1-based number. Every
 * accessor checks that the number is in 1..3, throws IndexOutOfRangeException otherwise, and then
 * uses number minus one as the array index. Setting an IMEI or phone number goes through the
 * slot's property setter, which also marks that field as present.
 */
using System;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Batch.Bags
{
	/// <summary>
	/// Class containing information on what and how to update devices.
	/// </summary>

	public class BatchDevicesUpdateBag
    {
    	private const int				MaxDevices = 3;
		private readonly DeviceUpdateBag[]			_devicesUpdateBags = new DeviceUpdateBag[MaxDevices];

        public BatchDevicesUpdateBag()
        {
            for(int a = 0; a < MaxDevices; a++)
                _devicesUpdateBags[a] = new DeviceUpdateBag();
        }


        /// <summary>
        /// the username to Update
        /// </summary>
        public string Username
        {
            get;
            set;
        }


        public void AddDeviceIMEI(int iDeviceNumber, string strValue)
        {
            // Device 0 or 4 is rejected, device 1 maps to slot 0 and device 3 to slot 2.
            if (iDeviceNumber < 1 || iDeviceNumber > MaxDevices)
                throw new IndexOutOfRangeException(String.Format("Only {0} devices supported", MaxDevices));

            _devicesUpdateBags[iDeviceNumber - 1].DeviceIMEI = strValue;
        }


        public void AddDevicePhoneNumber(int iDeviceNumber, string strValue)
        {
            if (iDeviceNumber < 1 || iDeviceNumber > MaxDevices)
                throw new IndexOutOfRangeException(String.Format("Only {0} devices supported", MaxDevices));

            _devicesUpdateBags[iDeviceNumber - 1].DevicePhoneNumber = strValue;
        }


        /// <summary>
        /// Returns the live slot, so changes to it show in this bag.
        /// </summary>
        public DeviceUpdateBag Get(int iDeviceNumber)
        {
            if (iDeviceNumber < 1 || iDeviceNumber > MaxDevices)
                throw new IndexOutOfRangeException(String.Format("Only {0} devices supported", MaxDevices));

            return _devicesUpdateBags[iDeviceNumber - 1];
        }
    }
}

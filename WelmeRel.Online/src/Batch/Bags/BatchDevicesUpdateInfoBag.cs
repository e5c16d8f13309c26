/*
 * Records, for each device slot, the device definition, message field dictionary and profile IDs
 * to apply in a batch update. BatchDevicesUpdateInfoBag creates three BatchDeviceInfo slots up
 * front and exposes them by 1-based device number. It rejects numbers outside 1..3 with
 * IndexOutOfRangeException. Set stores the three IDs, and the DeviceDefinition property loads the
 * definition for the stored ID on first read.
 */
using System;
using Privitix.DAO;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Batch.Bags
{
    /// <summary>
    /// Class containing information on a single device
    /// </summary>
    public class BatchDeviceInfo
    {
        DeviceDefinition    _devDef;

        public int          DeviceDefinitionID { get; private set; }
        public int          MsgFieldDictionaryID { get; private set; }
        public int          ProfileID { get; private set; }


        /// <summary>
        /// The second argument, iDevMapID, is stored as MsgFieldDictionaryID.
        /// </summary>
        public void Set(int iDevDefID, int iDevMapID, int iProfileID)
        {
            DeviceDefinitionID = iDevDefID;
            MsgFieldDictionaryID = iDevMapID;
            ProfileID = iProfileID;
        }

        public DeviceDefinition DeviceDefinition
        {
            get
            {
                // The definition is loaded through DeviceDefinitionReader and cached in _devDef. A
                // missing record throws NotFoundException and leaves the cache empty, so the next
                // read queries again. Set does not touch _devDef, so a definition already loaded
                // stays cached even if DeviceDefinitionID later changes.
                if (_devDef == null)
                {
                    _devDef = new DeviceDefinitionReader().GetByID(DeviceDefinitionID);
                    if (_devDef == null)
                        throw new NotFoundException(String.Format("Device Definition with ID {0} was not found", DeviceDefinitionID));
                }

                return _devDef;
            }
        }
    }

    /// <summary>
    /// Class containing information on updating info for devices
    /// </summary>

    public class BatchDevicesUpdateInfoBag
    {
        const int                   MaxDevices = 3;
        readonly BatchDeviceInfo[]  _devicesInfo = new BatchDeviceInfo[MaxDevices];


        public BatchDevicesUpdateInfoBag()
        {
            for (int a = 0; a < MaxDevices; a++)
                _devicesInfo[a] = new BatchDeviceInfo();
        }


        public void Set(int iDeviceNumber, int iDevDefID, int iDevMapID, int iProfileID)
        {
            if (iDeviceNumber < 1 || iDeviceNumber > MaxDevices)
                throw new IndexOutOfRangeException(String.Format("Only {0} devices supported", MaxDevices));

            _devicesInfo[iDeviceNumber - 1].Set(iDevDefID, iDevMapID, iProfileID);
        }


        public BatchDeviceInfo Get(int iDeviceNumber)
        {
            if (iDeviceNumber < 1 || iDeviceNumber > MaxDevices)
                throw new IndexOutOfRangeException(String.Format("Only {0} devices supported", MaxDevices));

            return _devicesInfo[iDeviceNumber - 1];
        }


    }
}

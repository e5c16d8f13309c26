/*
 * Records device additions, updates and removals as user-action entries in the Devices category.
 * Process sets the message and the confirmation from the event arguments. It then converts the
 * device to a bag, serializes it and stores it as object data, unless the writer already has some.
 * The base class supplies the user, application, time and storage.
 */
using System;
using Privitix.ObjectEvent;
using WelmeRel.Terminal.UserAction;
using Privitix.Serialization;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Terminal.UserAction.Handlers
{
    [Loadable(Description = "Device handler.", Installable = true)]
    public class DeviceHandler : UserActionEventHandlerBase
    {
        #region Reflection

        public override void Register(ObjectEventManager em)
        {
            em.Subscribe(0, typeof(Device), 0, this.GetType(), "Update");
            em.Subscribe(0, typeof(Device), 0, this.GetType(), "Removing");
        }

        #endregion
        #region ObjectEvents

        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
                Device obj = (Device)sender;

                // set default
                writer.Category = "Devices";

                if (string.Compare(strOperation, "Update", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Update arrives as an array holding the Guid and then the new-flag; a
                    // non-empty Guid on an existing device selects the load path below instead of
                    // a new message.
                    object[] args = (object[])arg;

                    Guid guid = (Guid)args[0];
                    bool bIsNew = (bool)args[1];

                    // New
                    if (bIsNew)
                    {
                        writer.Message = string.Format("Added device '{1}' ({0}).", obj.ID, obj.DeviceName);
                    }
                    // Update
                    else
                    {
                        if (guid == Guid.Empty)
                        {
                            writer.Message = string.Format("Updated device '{1}' ({0}).", obj.ID, obj.DeviceName);
                        }
                        else
                        {
                            // Sets no message itself; the writer is filled from the entry stored
                            // under this Guid and then confirmed.
                            writer.LoadByGuid(guid);
                            writer.Confirmed = true;
                        }
                    }
                }
                else if (string.Compare(strOperation, "Removing", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    Guid guid = (Guid)arg;
                    writer.Guid = guid;

                    writer.Message = string.Format("Removed device '{1}' ({0}).", obj.ID, obj.DeviceName);
                    writer.Confirmed = false;
                }


            // Runs after every operation, including unmatched ones, so any writer still without
            // data gets the device bag.
            if (writer.ObjectData == null)
            {
                // Get object data
                writer.ObjectData = this.m_GetObjectData(obj);
            }
        }

        private string m_GetObjectData(Device obj)
        {
            // Converts to a bag before serializing, so the stored XML holds the bag's serialized
            // fields rather than the live device.
            DeviceBag bag = obj.ToBag();

            string strObjectData = this.GetObjectDataSerialize(bag);
            return strObjectData;
        }

        #endregion
    }
}

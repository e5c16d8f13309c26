/*
 * Defines a click script that runs on user Add, Edit and Delete operations, plus the publisher
 * object that carries a user's data into those scripts. CreatePublisher builds a snapshot
 * container from a user: the user bag, up to three of the user's devices and an empty custom-field
 * map. It wraps that container with the current session's application ID. The publisher holds
 * before and after snapshots; its Trigger methods signal the matching operation, and OnError turns
 * failures in those operations into a ScriptingException. Custom fields stay empty until
 * LoadCustomFields is called on a container.
 */
using System;
using Privitix;
using Privitix.Directory;
using Privitix.ObjectEvent;
using System.Collections.Generic;
using Jayrock.Json;
using System.ComponentModel;
using Privitix.Scripting;
using WelmeRel.Online.Directory;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online;
using Privitix.DAO;
using WelmeRel.Online.Event;
using Jayrock.Json.Conversion;

namespace WelmeRel.Online.Scripting
{
    [Loadable(
        Description = "Edit User click script")]
    public class EditUserClickScript : ClickScript
    {
        public override string Kind
        {
            get
            {
                return "User";
            }
        }
        /// <summary>
        /// These names must match the strings passed by the publisher's Trigger methods and checked
        /// in OnError, or signals will not reach the script.
        /// </summary>
        public override string[] Operations
        {
            get
            {
                return new string[]
				{
					"Add",
					"Edit",
                    "Delete"
				};
            }
        }

        /// <summary>
        /// AuthorizeRun casts its publisher to this single type, so any other publisher object
        /// would fail that cast.
        /// </summary>
        public override Type[] PublisherTypes
        {
            get { return new Type[] { typeof(EditUserClickScriptPublisher) }; }
        }

        public override void AuthorizeRun(Session session, object oPublisher, string strOperation, object arg)
        {
            EditUserClickScriptPublisher publisher = (EditUserClickScriptPublisher)oPublisher;

            // Access is checked against the user being edited, taken from the after snapshot, not
            // against the session's own user.
            AssertUserAccess(session, publisher.ID);
        }

        /// <summary>
        /// Loads the user by username and reuses CreatePublisher, so test runs see the same
        /// publisher shape as real triggers.
        /// </summary>
        public override object GetTestPublisher(string strPublisherName)
        {
            GateUser testUser = new GateUser();
            testUser.LoadByUsername(strPublisherName);

            return CreatePublisher(testUser);
        }

        /// <summary>
        /// Only the first three devices the reader returns are kept, in that order; extra devices
        /// are dropped. Empty slots get a default device with ID 0 and a null IMEI. Example: a user
        /// with two devices fills Dev1 and Dev2, and Dev3 stays default.
        /// </summary>
        public static EditUserClickScriptPublisher CreatePublisher(GateUser user)
        {
            // Load devices
            List<DeviceBag> listDevices = new List<DeviceBag>(new DeviceReader().GetByOwnerID(user.ID));
            // Reads Session.CurrentSession, so this needs a current session to exist when it is
            // called.
            int iAppID = Session.CurrentSession.ApplicationID;

            EditUserClickScriptDeviceContainer devCont = new EditUserClickScriptDeviceContainer();
            // The container's constructor already fills all three slots with defaults; these
            // assignments replace them with loaded devices where available.
            devCont.Dev1 = listDevices.Count > 0 ? 
                                new EditUserClickScriptDevice() { ID = listDevices[0].ID, IMEI = listDevices[0].IMEI } : 
                                new EditUserClickScriptDevice();
            devCont.Dev2 = listDevices.Count > 1 ?
                                new EditUserClickScriptDevice() { ID = listDevices[1].ID, IMEI = listDevices[1].IMEI } :
                                new EditUserClickScriptDevice();
            devCont.Dev3 = listDevices.Count > 2 ?
                                new EditUserClickScriptDevice() { ID = listDevices[2].ID, IMEI = listDevices[2].IMEI } :
                                new EditUserClickScriptDevice();


            EditUserClickScriptContainer cont = new EditUserClickScriptContainer();

            cont.User = user.ToBag();
            cont.Devices = devCont;
            // Custom fields are not loaded here; scripts see an empty map unless LoadCustomFields
            // runs on this container.
            cont.CustomFields = new Dictionary<string, string>();


            // Passing null as the before snapshot makes the constructor reuse the after snapshot
            // for both.
            return new EditUserClickScriptPublisher(
                iAppID,
                null,
                cont
                );
        }
    }

    public class EditUserClickScriptPublisher : Privitix.ObjectEvent.IApplicationAwarePublisher, Privitix.ObjectEvent.ISignalError
    {
        private int m_iApplicationID;

        private EditUserClickScriptContainer m_beforeEdit;

        private EditUserClickScriptContainer m_afterEdit;

        internal EditUserClickScriptPublisher()
        { }

        public EditUserClickScriptPublisher(
            int iApplicationID,
            EditUserClickScriptContainer beforeEdit,
            EditUserClickScriptContainer afterEdit)
        {
            this.m_iApplicationID = iApplicationID;
            // With a null beforeEdit, both fields refer to the same container instance, so a
            // change made through one is visible through the other.
            this.m_beforeEdit = beforeEdit == null ? afterEdit : beforeEdit;
            this.m_afterEdit = afterEdit;
        }

        internal EditUserClickScriptContainer BeforeEdit
        {
            get
            {
                return this.m_beforeEdit;
            }
        }

        internal EditUserClickScriptContainer AfterEdit
        {
            get
            {
                return this.m_afterEdit;
            }
        }

        public int ID
        {
            get
            {
                // Needs a non-null after snapshot with its User set.
                return m_afterEdit.User.Id;
            }
        }

        public int ApplicationID
        {
            get
            {
                return this.m_iApplicationID;
            }
        }

        /// <summary>
        /// Errors in any other operation name are ignored here. The new exception carries only the
        /// original message text.
        /// </summary>
        public void OnError(Exception ex, string strOperation)
        {
            if (strOperation == "Add" ||
                strOperation == "Edit" ||
                strOperation == "Delete")
            {
                throw new ScriptingException("Error executing ClickScript. Message: " + ex.Message);
            }
        }

        public void TriggerAdd()
        {
            // Each trigger creates its own ObjectEventManager and signals with a null argument.
            new ObjectEventManager().Signal(this, "Add", null);
        }

        public void TriggerEdit()
        {
            new ObjectEventManager().Signal(this, "Edit", null);
        }

        public void TriggerDelete()
        {
            new ObjectEventManager().Signal(this, "Delete", null);
        }
    }

    public class EditUserClickScriptDeviceContainer
    {
        public EditUserClickScriptDeviceContainer()
        {
            Dev1 = new EditUserClickScriptDevice();
            Dev2 = new EditUserClickScriptDevice();
            Dev3 = new EditUserClickScriptDevice();
        }
        public EditUserClickScriptDevice Dev1 { get; set; }
        public EditUserClickScriptDevice Dev2 { get; set; }
        public EditUserClickScriptDevice Dev3 { get; set; }
    }

    public class EditUserClickScriptContainer
    {
        /// <summary>
        /// Becomes true once LoadCustomFields starts and is never reset.
        /// </summary>
        private bool m_bIsCustomFieldsLoaded = false;

        public EditUserClickScriptContainer()
        {
            Devices = new EditUserClickScriptDeviceContainer();
            CustomFields = new Dictionary<string, string>();
        }

        public GateUserBag User { get; set; }

        public EditUserClickScriptDeviceContainer Devices { get; set; }

        public Dictionary<string, string> CustomFields { get; set; }

        public bool IsCustomFieldPreloaded
        {
            get
            {
                return m_bIsCustomFieldsLoaded;
            }
        }

        /// <summary>
        /// The flag is set before reading, so it stays true even if the read throws. The dictionary
        /// is replaced, so earlier entries are lost; a repeated FieldLabel keeps the last value
        /// read. Requires User to be set, since its Id selects the values.
        /// </summary>
        public void LoadCustomFields(int iApplicationID)
        {
            m_bIsCustomFieldsLoaded = true;

            CustomFields = new Dictionary<string, string>();
            foreach (WelmeRel.CustomFields.CustomFieldValueBag fieldValue in new WelmeRel.CustomFields.CustomFieldValueReader().GetCustomFieldValuesByApplicationObjectAndNamespace(iApplicationID, User.Id, "user"))
            {
                this.CustomFields[fieldValue.FieldLabel] = fieldValue.Value;
            }
        }
    }

    public class EditUserClickScriptDevice
    {
        public int ID { get; set; }

        public string IMEI { get; set; }
    }
}

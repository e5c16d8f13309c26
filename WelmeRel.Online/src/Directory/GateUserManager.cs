/*
 * Loads, saves, removes and batch-updates directory users together with their devices,
 * driver-to-vehicle links, roles, tags, custom field values, accumulators, images and display
 * attributes. SaveUser works in two phases: first it makes database writes inside an
 * AutoTransaction and commits them; then it sends commands to the server through _cmdToServer for
 * driver tracking, disconnects, devices, the track recorder and new accumulators. If that second
 * phase fails, it removes a newly created user and any new accumulators by hand. Only after both
 * phases succeed does it refresh the in-memory user store and enqueue a push message. LoadUser
 * adds EditableInfo entries for users viewed outside their original application, and SaveUser and
 * m_SetDevice read those entries back to keep the original template and mapper IDs. The batch
 * methods isolate failures per user and disconnect all updated users with one command at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Directory.DAO;
using Privitix.License;
using Privitix.Templating;

using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Command;
using WelmeRel.Online.Directory.ViewBags;
using WelmeRel.Online.Batch.Bags;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Accumulator.Command;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Http.Push;
using WelmeRel.Online.Net.Direct;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.DriverID;
using WelmeRel.Online.DriverID.Command;
using WelmeRel.Online.Directory.Net;

using WelmeRel.CustomFields;
using WelmeRel.UserImages.DataAccess;
using WelmeRel.UserImages.BO;
using WelmeRel.UserImages.Bags;
using WelmeRel.UserImages;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// GateUserManager Class
    /// </summary>
    public class GateUserManager
    {
        /// <summary>
        /// One logger shared by every instance. SaveUser and RemoveUser log errors before
        /// rethrowing, and m_SetDevice logs at info level when a device definition cannot be
        /// loaded.
        /// </summary>
        protected static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        
        #region LoadUser

        /// <summary>
        /// Builds the edit-form bag for one user. A positive ID that matches no row throws. An ID
        /// below 1 with no row gives an empty bag, so a new-user form can use the same path. For
        /// example, LoadUser(app, 0) returns CreateEmpty(app), while LoadUser(app, 999) with no
        /// such user throws "User was not found.". When the app differs from the user's original
        /// app, the bag is then annotated through the m_Validate* helpers.
        /// </summary>
        public WelmeRel.Online.Directory.ViewBags.UserBag LoadUser(int iApplicationID, int iUserID)
        {
            GateUserReader gurUser = new GateUserReader();
            // Only the first returned bag is used.
            List<GateUserBag> lst = new List<GateUserBag>(gurUser.GetUsersByIDs(new int[]{iUserID}, 0, -1));

            WelmeRel.Online.Directory.ViewBags.UserBag oUserBag = null;
            GateUser oUser = null;
            if (lst.Count > 0)
            {
                // oUser stays null for the empty-bag case, which later skips the cross-application
                // checks.
                oUser = new GateUser(lst[0]);

                // Driver.
                GateUser gu = new GateUser();
                // Looks up the record whose DefaultDriverUserID equals this user's ID, which is
                // the vehicle that m_SetDriverInfo coupled the user to. An ID of 0 or less means
                // there is none, and UserBag.Create then receives null.
                gu.LoadByDefaultDriverID(oUser.ID);

                if (gu.ID <= 0)
                {
                    gu = null;
                }
                
                oUserBag = WelmeRel.Online.Directory.ViewBags.UserBag.Create(oUser, gu, iApplicationID);
                
            }
            else if (iUserID < 1)
            {
                // Reached only when no row matched and the requested ID is 0 or negative.
                oUserBag = WelmeRel.Online.Directory.ViewBags.UserBag.CreateEmpty(iApplicationID);
            }
            
            // Covers a positive ID with no matching row. Neither branch above assigned a bag in
            // that case.
            if(oUserBag == null)
            {
                throw new Exception("User was not found.");
            }

            //get images
            UserImageDataReaderDAO reader = UserImageDAOFactory.GetDAOFactory().GetUserImageDataReaderDAO();
            // Images are loaded by the bag's own ID, so an empty bag queries with its default ID.
            oUserBag.Images = reader.GetByUserId(oUserBag.ID, false);

            //
            // Check if some items has been imported from a different organization
            // than the currently selected organization. Visually notify these to the end
            // user in case the export was on a higher level in the organization
            // and unintentionally might have imported hidden items to the user.
            //
            if (oUser != null && oUser.OriginalApplicationID > 0) // Only for templated users.
            {
                // Each helper only adds EditableInfo entries when iApplicationID differs from the
                // original application. SaveUser later reads the "userTemplate" key, and
                // m_SetDevice reads the "deviceMapper1".."deviceMapper3" keys, to keep the
                // original IDs instead of values posted from the foreign application.
                m_ValidateUserTemplate(iApplicationID, oUser.OriginalApplicationID, oUserBag.UserTemplateID, oUserBag);

                // The slot index 1..3 becomes part of the EditableInfo key. m_SetDevice builds the
                // same key from its iIdx, so the numbers must match the device slots.
                m_ValidateDeviceMapper(iApplicationID, oUser.OriginalApplicationID, oUserBag.Device1.MapperID, 1, oUserBag);
                m_ValidateDeviceMapper(iApplicationID, oUser.OriginalApplicationID, oUserBag.Device2.MapperID, 2, oUserBag);
                m_ValidateDeviceMapper(iApplicationID, oUser.OriginalApplicationID, oUserBag.Device3.MapperID, 3, oUserBag);

                // Only adds a marker entry. Accumulator edits are gated separately in SaveUser by
                // comparing the app with the user's OriginalApplicationID.
                m_ValidateAccumulators(iApplicationID, oUser.OriginalApplicationID, oUserBag);
            }
            
            return oUserBag;
        }

        /// <summary>
        /// Loads the user image.
        /// </summary>
        /// <param name="userImageId">The user image id.</param>
        /// <returns></returns>
        public UserImageBag LoadUserImage(int userId, int userImageId)
        {
            // Both the user ID and the image ID are passed to the reader, so an image is looked up
            // within that user's images.
            UserImageDataReaderDAO reader = UserImageDAOFactory.GetDAOFactory().GetUserImageDataReaderDAO();
            return reader.GetByID(userId, userImageId, true);
        }

        /// <summary>
        /// Loads the primary user image.
        /// </summary>
        /// <param name="iUserID">The user id.</param>
        /// <returns></returns>
        public UserImageBag LoadPrimaryUserImage(int iUserID, bool loadFullSizeImage)
        {
            UserImageDataReaderDAO reader = UserImageDAOFactory.GetDAOFactory().GetUserImageDataReaderDAO();
            return reader.LoadPrimaryUserImage(iUserID, loadFullSizeImage);
        }
        #endregion LoadUser

        #region SaveUser
        public GateUser SaveUser(   Application application, 
                                    WelmeRel.Online.Directory.ViewBags.UserBag user, 
                                    AddUserToApplicationHandler addUserToApplicationHandle
                                )
        {
            // A null access mask means no restriction, so m_SetRoles and m_SetTags may change
            // every role and tag of the application.
            return SaveUser(application, user, null, addUserToApplicationHandle);
        }

        /// <summary>
        /// Builds a snapshot of a user and its three device slots for the edit-user script. Custom
        /// fields are loaded only when iAppID is positive. m_createEditUserClickScriptPublisher
        /// passes 0 for the "after" snapshot, so only the "before" snapshot carries custom fields
        /// loaded here.
        /// </summary>
        private EditUserClickScriptContainer m_createEditUserClickScriptContainer( int iAppID, GateUserBag guOriginal, DeviceClickScriptContainer container )
        {
            var scriptContainer =
                    new EditUserClickScriptContainer
                    {
                        User = guOriginal,
                        Devices = new EditUserClickScriptDeviceContainer()
                        {
                            Dev1 =
                                new EditUserClickScriptDevice { ID = container.Dev1ID, IMEI = container.Dev1IMEI }
                            ,
                            Dev2 =
                                new EditUserClickScriptDevice {ID=container.Dev2ID,IMEI=container.Dev2IMEI}
                            ,
                            Dev3 =
                                new EditUserClickScriptDevice {ID=container.Dev3ID,IMEI=container.Dev3IMEI}
                        }
                    };
            // A zero app ID skips LoadCustomFields entirely.
            if (iAppID > 0)
            {
                scriptContainer.LoadCustomFields(iAppID);
            }
            return scriptContainer;
        }

        private EditUserClickScriptPublisher m_createEditUserClickScriptPublisher( int iAppID, EditUserClickScriptContainer originalData, GateUserBag originalUserBag, DeviceClickScriptContainer container )
        {
            // Pairs the "before" data supplied by the caller with a freshly built "after"
            // snapshot. For a new user in SaveUser, originalData is null because no earlier state
            // exists.
            return new EditUserClickScriptPublisher( iAppID, originalData, m_createEditUserClickScriptContainer( 0, originalUserBag, container ) );
        }

        public GateUser SaveUser(   Application application, 
                                    WelmeRel.Online.Directory.ViewBags.UserBag user, 
                                    UserTemplateBag accessMask,
                                    AddUserToApplicationHandler addUserToApplicationHandle
                                )
        {
            // This overload always runs the edit or add script.
            return SaveUser(application, user, accessMask, addUserToApplicationHandle, true);
        }

        /// <summary>
        /// Creates or updates a user.
        /// </summary>
        /// <param name="user"></param>
        /// <returns>Created/Updated user.</returns>
        public GateUser SaveUser(   Application application, 
                                    WelmeRel.Online.Directory.ViewBags.UserBag user, 
                                    UserTemplateBag accessMask,
                                    AddUserToApplicationHandler addUserToApplicationHandle,
                                    bool bRunEditUserScript
                                )
        {
            // Stored on the instance because m_SetRoles reads it for new users. It must be
            // assigned before m_SetRoles runs, and it keeps the last caller's handler until the
            // next SaveUser.
            _addUserToApplication = addUserToApplicationHandle;
            int iAppID = application.ID;

            GateUser userWriter = new GateUser();
            // Accumulators created in this save. They are initialised on the server after commit,
            // or removed again if the server phase fails.
            var accountsToInit = new List<AccBagAcc>();
            // Assigned inside the transaction. Any exception there is rethrown, so the value is
            // always set when the message phase reads it.
            SetDriverResult setDriverResult;
            EditUserClickScriptContainer originalScriptContainer = null;
            // Collects marker and fuel-consumption attributes as they are written. A null value
            // marks an attribute that was removed. The collection is pushed by m_updateStore only
            // after both phases succeed.
            Dictionary<string, AttributeBase> dctAtt = new Dictionary<string, AttributeBase>();
            try
            {
                // Commit is the last statement inside the block, so an exception from any earlier
                // step leaves the transaction uncommitted.
                using (AutoTransaction tx = new AutoTransaction())
                {
                    // Stays true for new users, so their accumulators are always saved.
                    bool bContinue = true;
                    
                    if (user.ID > 0)
                    {
                        userWriter.LoadByID(user.ID);
                        // True only when editing from the application the user originated in. It
                        // gates the accumulator loop below.
                        bContinue = iAppID == userWriter.OriginalApplicationID;

                        // Reloads the stored state to capture device IDs and IMEIs before any
                        // change. It throws if the user no longer exists, which aborts the save.
                        var originalUser = LoadUser(iAppID, user.ID);
                        var originalDevices = new DeviceClickScriptContainer
                                      {
                                          Dev1ID = originalUser.Device1.ID,
                                          Dev1IMEI = originalUser.Device1.IMEI,
                                          Dev2ID = originalUser.Device2.ID,
                                          Dev2IMEI = originalUser.Device2.IMEI,
                                          Dev3ID = originalUser.Device3.ID,
                                          Dev3IMEI = originalUser.Device3.IMEI,
                                      };
                        // The "before" snapshot for the edit script. It is taken before any field
                        // is overwritten.
                        originalScriptContainer = m_createEditUserClickScriptContainer(iAppID, userWriter.ToBag(), originalDevices);
                    }

                    // When the posted bag carries a "userTemplate" EditableInfo entry, as
                    // m_ValidateUserTemplate adds for a user loaded outside its original app, the
                    // ID from that entry wins over the posted UserTemplateID.
                    userWriter.UserTemplateID = user.EditableInfo.ContainsKey("userTemplate") ? user.EditableInfo["userTemplate"].ID : user.UserTemplateID;
                    userWriter.Username = user.Details.Username;
                    // An empty or null password leaves the stored password unchanged.
                    if(!String.IsNullOrEmpty(user.Details.Password))
                    {
                        userWriter.Password = user.Details.Password;
                    }
                    userWriter.Name = user.Details.Name;
                    userWriter.Surname = user.Details.Surname;
                    userWriter.Email = user.Details.Email;
                    userWriter.DriverID = user.DriverInfo.DriverID;
                    userWriter.Description = user.Details.Description;
                    // Every save marks the user activated, whether it is a new or an existing
                    // user.
                    userWriter.IsActivated = true;
                    // First write. It must come before the helpers below because they use
                    // userWriter.ID.
                    userWriter.Update();
                    
                    // An invalid email throws before anything is configured, which also aborts the
                    // transaction.
                    m_SetPhoneNumberAndEmail(iAppID, user, userWriter);
                    // For a new user this calls the add-to-application handler, and it throws
                    // IsNewException when no handler was given.
                    m_SetRoles(iAppID, user, userWriter, accessMask);
                    //Tags has its own accessMask value.
                   if(accessMask == null || accessMask.Items["tags"] == null || accessMask.Items["tags"].Visible)
                    {
                        m_SetTags(iAppID, user, userWriter, accessMask);
                    }

                    // Throws InvalidOperationException when the user is set as its own default
                    // vehicle, or when the chosen vehicle already has another driver. The result
                    // records the vehicles to disconnect after commit.
                    setDriverResult = m_SetDriverInfo(user, userWriter);
                    // Marker and fuel writes also fill dctAtt for the later push.
                    m_SetMarker(user, userWriter, dctAtt);
                    m_SetExpectedFuelConsumption(userWriter.ID, user.Details.ExpectedFuelConsumption, dctAtt);

                    m_SetCustomValues(user, userWriter);
                    // Deletes images flagged for removal and stores a newly uploaded image. An
                    // invalid upload throws and aborts the save.
                    m_SetImages(user, userWriter.ID);

                    //Only setting accumulators for users that are originated from this app to avoid inconsistent states.
                    //When cross posting users the original app is selected for configuration reasons.
                    if (bContinue)
                    {
                        // m_setAccumulator returns a value only for accumulators it created. Those
                        // need server initialisation after commit.
                        foreach (var accBag in user.Accumulators)
                        {
                            Accumulator.Accumulator acc = m_setAccumulator(userWriter, accBag);
                            if (acc != null)
                                accountsToInit.Add(new AccBagAcc { Bag = accBag, Acc = acc });
                        }
                    }

                    // script call
                    {
                        // The "after" device snapshot comes from the posted bag. Device changes
                        // themselves are only sent to the server later, in the message phase.
                        var dev = new DeviceClickScriptContainer
                                      {
                                          Dev1ID = user.Device1.ID,
                                          Dev1IMEI = user.Device1.IMEI,
                                          Dev2ID = user.Device2.ID,
                                          Dev2IMEI = user.Device2.IMEI,
                                          Dev3ID = user.Device3.ID,
                                          Dev3IMEI = user.Device3.IMEI,
                                      };
                        var scriptContainer = m_createEditUserClickScriptPublisher( iAppID, 
                            originalScriptContainer, userWriter.ToBag(),
                            dev);
                        // The script choice follows the posted ID: a positive ID triggers edit,
                        // and 0 triggers add.
                        if (bRunEditUserScript)
                        {
                            if (user.ID > 0)
                            {
                                scriptContainer.TriggerEdit();
                            }
                            else
                            {
                                scriptContainer.TriggerAdd();
                            }
                        }
                    }

                    // Runs after all writes in the transaction, so an exception from either check
                    // prevents the commit and drops the new or changed user.
                    application.CheckMaxUsers();
                    new LicenseManager().CheckValid();

                    tx.Commit();
                }
                        
            }
            catch (Exception ex)
            {
                // Every exception is rethrown. Only DeviceAlreadyExistsException skips logging.
                if (ex is DeviceAlreadyExistsException)
                {
                    // Let client handle this exception.
                }
                else
                {
                    m_nlog.ErrorException("Error saving user", ex);
                }
                throw;
            }

            /////////////// Message ///////////////
            try
            {

                // From here the database transaction is already committed. Failures in this block
                // are undone manually in the catch below, not by a rollback.
                if (setDriverResult.DriverCoupled)
                {
                    try
                    {
                        // Only a positive default vehicle gets a track command. It carries the
                        // posted change date and the current UTC time.
                        if (user.DriverInfo.DefaultVehicleID > 0)
                        {
                            _cmdToServer(new SetDriverTrackCmdBuilder(iAppID, user.DriverInfo.DefaultVehicleID, userWriter.ID, user.DriverInfo.DefaultVehicleChangeDate, DateTime.UtcNow));
                        }
                    }
                    catch
                    {
                        // If the command fails, the vehicle's DefaultDriverUserID written by
                        // m_SetDriverInfo is reset to 0. The database then no longer holds a
                        // coupling the server never received. The rethrow also runs the outer
                        // cleanup.
                        if (user.DriverInfo.DefaultVehicleID > 0)
                        {
                            GateUser gateUserToUpdate = new GateUser();
                            gateUserToUpdate.LoadByID(user.DriverInfo.DefaultVehicleID);
                            gateUserToUpdate.DefaultDriverUserID = 0;
                            gateUserToUpdate.Update();
                        }
                        throw;
                    }
                }

                // VehiclesAffected holds the previously coupled vehicle, the newly coupled one, or
                // the decoupled one. All of them are disconnected in one command.
                if (setDriverResult.VehiclesAffected.Count > 0)
                {
                    _cmdToServer(new DisconnectDeviceCmdBuilder(setDriverResult.VehiclesAffected.ToArray(), DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
                }

                // Handling driver changes.
                if (userWriter.IsDriver)
                {
                    // Finds the parent user linked to this driver as a child. If there is one,
                    // that parent is disconnected so the driver change takes effect.
                    DriverIDStatusWriter writer = new DriverIDStatusWriter();
                    writer.LoadByChildUserID(userWriter.ID);
                    if (writer.ParentUserID > 0)
                    {
                        _cmdToServer(new DisconnectDeviceCmdBuilder(new int[] {writer.ParentUserID}, DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs));
                    }
                }

                // Device slots are applied after the driver changes. An ownership mismatch throws
                // AuthorizationException and triggers the cleanup below.
                m_SetDevice(user, user.Device1, 1, userWriter);
                m_SetDevice(user, user.Device2, 2, userWriter);
                m_SetDevice(user, user.Device3, 3, userWriter);
                // Sent on every save, with the full set of settings.
                m_SetTrackRecorder(user, userWriter);

                // Initialize all new accumulators for other variables.
                foreach (var item in accountsToInit)
                {
                    // Each new accumulator starts from the posted current value and its timestamp.
                    _cmdToServer( new InitiateAccumulatorCmdBuilder(item.Acc.ID, item.Bag.CurrentValue, item.Bag.CurrentValueTime));
                }

            }
            catch (Exception e)
            {
                // Delete the new object if anything goes wrong, to prevent corrupted User objects.
                if (user.ID == 0 && userWriter.ID > 0)
                {
                    // Only a user created by this call is removed, which the pair of posted ID 0
                    // and assigned ID > 0 identifies. An existing user keeps the committed
                    // changes.
                    userWriter.Remove();
                    userWriter.Update();
                }
                foreach (var item in accountsToInit)
                {
                    // New accumulators are removed for both new and existing users. Corrections to
                    // accumulators that already existed stay in place.
                    item.Acc.Remove();
                    item.Acc.Update();
                }
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw;
            }

            /////////////// STORE ///////////////
            m_updateStore(userWriter.ID, dctAtt);

            // By this point the database is committed, the server commands are sent, and the store
            // refresh plus push has been queued.
            return userWriter;
        }
        
        /// <summary>
        /// Keeps the posted bag next to the accumulator created from it. Initialisation then uses
        /// the bag's value and time, and the cleanup in SaveUser uses Acc to remove it.
        /// </summary>
        class AccBagAcc
        {
            public ViewBags.AccumulatorBag Bag { get; set; }
            public Accumulator.Accumulator Acc { get; set; }
        }

        /// <summary>
        /// Output of m_SetDriverInfo, read by SaveUser after commit. DriverCoupled triggers the
        /// SetDriverTrack command, and VehiclesAffected lists the vehicle IDs to disconnect.
        /// </summary>
        internal class SetDriverResult
        {
            public SetDriverResult()
            {
                DriverCoupled = false;
                DriverDecoupled = false;
                // Starts empty, so SaveUser's Count check sends no disconnect when nothing
                // changed.
                VehiclesAffected = new List<int>();
            }

            public bool DriverCoupled { get; set; }
            public bool DriverDecoupled { get; set; }
            public List<int> VehiclesAffected { get; set; }
        }
        #endregion SaveUser
        #region RemoveUser
        /// <summary>
        /// Removal is a server command. Image rows are deleted only if that command did not throw.
        /// It returns true whenever no exception occurs, and any failure is logged and rethrown.
        /// </summary>
        public bool RemoveUser(int iApplicationID, int iUserID)
        {
            try
            {

                RemoveUserCmdBuilder cmd = new RemoveUserCmdBuilder(iUserID, iApplicationID);
                _cmdToServer(cmd);
                m_RemoveUserImages(iUserID);

            }
            catch (Exception e)
            {
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw;
            }

            return true;
        }

        #endregion RemoveUser
        
        #region private functions
        
        /// <summary>
        /// Up to three device slots, each with an ID and an IMEI, used for the edit-script
        /// snapshots. In the batch paths, empty slots hold 0 and an empty string.
        /// </summary>
        private struct DeviceClickScriptContainer
        {
            public int Dev1ID { get; set; }
            public string Dev1IMEI { get; set; }
            public int Dev2ID { get; set; }
            public string Dev2IMEI { get; set; }
            public int Dev3ID { get; set; }
            public string Dev3IMEI { get; set; }
        }

        /// <summary>
        /// Re-reads the full user and replaces its static data in the singleton store. It then
        /// builds a push message from the store's current track point, speed and device activity,
        /// plus the attributes changed in this call. First() throws if the user cannot be read
        /// back.
        /// </summary>
        private static void m_updateStore(int iUserID, IDictionary<string, AttributeBase> dctAtt)
        {
            var userBag = new GateUserReader().GetFullUsersByIDs(new[] { iUserID }, 0, 1).First();

            var store = UserDataStore.GetInstance();
            store.UpdateStaticData(userBag.ToStaticBag());

            var data = store.GetByID(iUserID);

            var msg = new UserDynamicDataPushBag(userBag.Id);
            msg.TrackPoint = data.TrackPoint;
            msg.CalculatedSpeed = data.CalculatedSpeed;
            msg.DeviceActivity = data.DeviceActivity;

            // Entries with null values are copied too. For example, clearing the marker colour in
            // m_SetMarker puts "MarkerColor" = null into the message.
            foreach(var att in dctAtt)
            {
                msg.Attributes[att.Key] = att.Value;
            }

            var publisher =
                MessagePublisherRepository.GetPublisher<UserDynamicDataPushPublisher>();
            publisher.EnqueueMessage(msg);
        }

        /// <summary>
        /// The command follows from the slot state. ID 0 with a definition means add. An ID with
        /// definition 0 means remove. An ID with a definition means update. ID 0 with definition 0
        /// sends nothing. A device ID owned by someone other than the user being saved throws
        /// before any command is built.
        /// </summary>
        private void m_SetDevice(UserBag user, UserDeviceBag device, int iIdx, GateUser writer)
        {
            FRCMD oCmd = null;

            if (device.ID > 0)
            {
                Device oDevice = new Device();
                oDevice.LoadByID(device.ID);
                if (oDevice.DeviceOwnerID != writer.ID)
                {
                    throw new Privitix.Directory.Security.AuthorizationException("Device does not belong to user which is currently being modified"
                            , Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
                }
            }

            // Falls back to the posted name when the definition lookup throws, and only logs the
            // failure at info level.
            string deviceDefName = device.Name;
            try
            {
                DeviceDefinitionReader deviceReader = new DeviceDefinitionReader();

                DeviceDefinition deviceDefinition = deviceReader.GetByID(device.DefinitionID);
                deviceDefName = deviceDefinition.DisplayName;
            }
            catch (Exception ex)
            {
                //Failed to load device definiton. Probably means that we configure a virtual device.
                m_nlog.InfoException("Unable to load device definition name.", ex);
            }

            // The mapper ID from the "deviceMapperN" EditableInfo entry wins over the posted one,
            // for users edited outside their original app.
            int iFieldDictionaryID = user.EditableInfo.ContainsKey("deviceMapper" + iIdx) ? user.EditableInfo["deviceMapper" + iIdx].ID : device.MapperID;

            //External users is listed as users, however cannot be loggined, they need remove of receiver.
            //Used to fix error saying MSISDN already occupied, when an external user already had the MSISDN as device.
            var msisdn = MSISDN.Parse(device.PhoneNumber);
            // If the parsed phone number already belongs to a device owned by the external-user
            // account, that device is removed first. The number is then free for this slot.
            // DeviceNotFoundException just means no device has the number.
            try
            {
                Device d = new Device();
                d.LoadByMSISDN(msisdn);
                User u = new User();
                u.LoadByID(d.DeviceOwnerID);
                if (u.Username == User.EXTERNALUSER_USERNAME)
                {
                    d.Remove();
                    d.Update();
                }
            }
            catch (DeviceNotFoundException)
            {
                //Nothing to do here.
            }

            // A new slot with a chosen definition. The device is created for the user being saved.
            if (device.ID == 0 && device.DefinitionID > 0)
            {
                oCmd = new AddDeviceCmdBuilder(
                        writer.ID,
                        deviceDefName,
                        device.IMEI,
                        msisdn,
                        null,
                        device.StaticIP,
                        device.StaticPort,
                        device.APN,
                        device.GprsUsername,
                        device.GprsPassword,
                        device.ProtocolID,
                        device.ProfileId,
                        iFieldDictionaryID,
                        device.DefinitionID,
                        device.MobileNetworkID,
                        device.DevicePassword,
                        device.HidePosition,
                        device.OneWireVariables);
            }
            else if (device.ID > 0 && device.DefinitionID == 0)
            {
                // Clearing the definition on an existing slot removes its device.
                oCmd = new RemoveDeviceCmdBuilder(device.ID);
            }
            else if (device.ID > 0 && device.DefinitionID > 0)
            {
                // An existing slot with a definition is updated in place, using the same fields as
                // the add case.
                oCmd = new UpdateDeviceCmdBuilder(
                        device.ID,
                        deviceDefName,
                        device.IMEI,
                        msisdn,
                        null,
                        device.StaticIP,
                        device.StaticPort,
                        device.APN,
                        device.GprsUsername,
                        device.GprsPassword,
                        device.ProtocolID,
                        device.ProfileId,
                        iFieldDictionaryID,
                        device.DefinitionID,
                        device.MobileNetworkID,
                        device.DevicePassword,
                        device.HidePosition,
                        device.OneWireVariables);
            }
            // No command when both ID and definition are 0.
            if (null != oCmd)
            {
                _cmdToServer(oCmd);
            }
        }
            
        /// <summary>
        /// Applies one posted accumulator setting for the user. The type must be global
        /// (ApplicationID 0) or belong to the user's original app, otherwise it throws. When
        /// enabled, a missing accumulator is created and returned for initialisation, and an
        /// existing one may be corrected; then the per-user settings are written. When disabled, an
        /// existing accumulator is removed through the server. It returns null in every case except
        /// creation.
        /// </summary>
        private Accumulator.Accumulator m_setAccumulator(GateUser userWriter,ViewBags.AccumulatorBag accBag)
        {
            Accumulator.Accumulator acc = null;

            var type = new AccumulatorType();
            type.LoadByID(accBag.Type.ID);
            if (type.ApplicationID != 0 && type.ApplicationID != userWriter.OriginalApplicationID)
            {
                string msg = string.Format("Editing accumulator {0} of type {1} ({2}) in app {3} for user {4} ({5}) with original app {6} not allowed", 
                    accBag.ID, type.ID, type.Name, type.ApplicationID, userWriter.ID, userWriter.Name, userWriter.OriginalApplicationID );
                throw new Exception(msg);
            }

            var accManager = new AccumulatorManager();
            accManager.LoadByUserID(userWriter.ID);
            // Looks up the user's accumulator of this type. Null means the user has none yet.
            Accumulator.Accumulator modifiedAcc = accManager.GetAccumulator( type.ID );

            if (accBag.Enabled)
            {
                if (modifiedAcc == null)
                {
                    modifiedAcc = type.CreateAccumulatorForUser(userWriter.ID);
                    acc = modifiedAcc;
                }
                else
                {
                    var reader = new AccumulatorDataReader();
                    // Reads the stored value at the posted timestamp so the two can be compared.
                    var curData = reader.GetValue(modifiedAcc.ID, accBag.CurrentValueTime);

                    // Tolerance is 360 for unit "second" and 100 for any other unit. Example:
                    // stored 1000 seconds with posted 1200 at the same timestamp gives a
                    // difference of 200 and no correction; posted 1400 gives 400 > 360 and
                    // corrects. A differing timestamp always corrects.
                    var dif = Math.Abs(curData.Value - accBag.CurrentValue);
                    var limit = modifiedAcc.UnitName == "second" ? 360 :
                                modifiedAcc.UnitName == "meter" ? 100 : 100;
                    if (dif > limit || curData.TimeStamp != accBag.CurrentValueTime )
                    {
                        // A correction is applied only for editable accumulators. Otherwise it is
                        // just logged and the stored value stays.
                        if (modifiedAcc.UserEditable)
                        {
                            modifiedAcc.Correct(accBag.CurrentValue, accBag.CurrentValueTime);
                        }
                        else
                        {
                            m_nlog.Info(string.Format("Data of Accumulator type {0} cannot be corrected using Edit User form.", modifiedAcc.GetType().Name));
                        }
                    }
                }

                // Only settings marked PerUser are taken from the bag. A missing or null posted
                // value keeps the current setting. The value is converted to the type of the
                // setting's default with the invariant culture, so a posted "5" becomes an int
                // when the default is an int. An unconvertible value throws.
                foreach (var def in modifiedAcc.DefinedSettings)
                {
                    if (!def.PerUser)
                        continue;
                    object val = null;
                    accBag.Settings.TryGetValue(def.Name, out val);
                    if (val != null)
                    {
                        var nativeType = def.DefaultValue.GetType();
                        modifiedAcc.Settings[def.Name] = Convert.ChangeType(val, nativeType,
                                                                            CultureInfo.InvariantCulture);
                    }
                }

                // Runs for both newly created and existing accumulators, so settings are saved
                // either way.
                modifiedAcc.Update();
            }
            else
            {
                if (modifiedAcc != null)
                {
                    // Removal goes through the server. The store then drops the type's message
                    // field for this user.
                    _cmdToServer(new RemoveAccumulatorCmdBuilder(modifiedAcc.ID));
                    UserDataStore.GetInstance().PruneMessageField(userWriter.ID, type.MessageField.ID);
                }
            }

            return acc;
        }
            
        /// <summary>
        /// Writes posted custom field values in two passes. Pass one matches each posted value to
        /// an existing stored value through its template item's designer item and updates it.
        /// Without a match, it finds or creates a global template item (TemplateID 0) and writes a
        /// new value. Pass two relinks stored values to the template items of the user's localized
        /// custom field template.
        /// </summary>
        private void m_SetCustomValues(UserBag user, GateUser writer)
        {
            int n = 0;
            while (n < user.CustomFieldsValues.Count)
            {
                // A null value becomes an empty string, so Value is never written as null.
                if (user.CustomFieldsValues[n].DefaultValue == null) user.CustomFieldsValues[n].DefaultValue = "";
                CustomFieldValueWriter customValueWriter = new CustomFieldValueWriter();

                CustomFieldValueReader customValueReader = new CustomFieldValueReader();

                // Get values for the user by writer.ID and namespace user
                bool bFound = false;
                var lstCustomValues = new List<CustomFieldValueBag>();
                // Re-read for every posted value, so values inserted for earlier entries in this
                // same loop are seen.
                lstCustomValues.AddRange(customValueReader.GetCustomFieldValueByObjectIDAndNamespace(writer.ID, "user"));

                for (int i = 0; i < lstCustomValues.Count; i++)
                {
                    CustomFieldDesignerItemWriter dWriter = new CustomFieldDesignerItemWriter();

                    var templateItem = new CustomFieldTemplateItemWriter();
                    templateItem.LoadByID(lstCustomValues[i].TemplateItemID);

                    dWriter.LoadByID(templateItem.DesignerItemID);
                    // Matches by designer item. The first stored value whose template item points
                    // at the posted designer item is updated, and the loop then stops.
                    if (dWriter.ID == user.CustomFieldsValues[n].DesignerItemID)
                    {
                        customValueWriter.LoadByID(lstCustomValues[i].ID);
                        customValueWriter.Value = user.CustomFieldsValues[n].DefaultValue;

                        // -------------------------------------------------------------
                        // get the templateitem for only this users template
                        // -------------------------------------------------------------
                        if (user.CustomFieldsValues[n].ID == 0)
                        {
                            //set templateitemID
                            CustomFieldTemplateItemWriter templItemwriter = new CustomFieldTemplateItemWriter();
                            // A posted ID of 0 means no template item is known. The global item
                            // for the designer item is looked up, and created if absent with the
                            // designer's default value, or the posted value if the designer has
                            // none.
                            templItemwriter.LoadByDesignerItemIDAndCustomFieldTemplateID(user.CustomFieldsValues[n].DesignerItemID, 0);
                        
                            if (templItemwriter.ID < 1)
                            {
                                templItemwriter.DesignerItemID = user.CustomFieldsValues[n].DesignerItemID;

                                CustomFieldDesignerItemWriter designerWriter = new CustomFieldDesignerItemWriter();
                                designerWriter.LoadByID(user.CustomFieldsValues[n].DesignerItemID);

                                templItemwriter.DefaultValue = designerWriter.DefaultValue != null ? designerWriter.DefaultValue : user.CustomFieldsValues[n].DefaultValue;
                                templItemwriter.TemplateID = 0;
                                templItemwriter.Required = user.CustomFieldsValues[n].Required;
                                templItemwriter.Visible = user.CustomFieldsValues[n].Visible;
                                templItemwriter.Update();
                            }

                            customValueWriter.TemplateItemID = (templItemwriter.ID);
                        }
                        else
                        {
                            // A non-zero posted ID is used directly as the template item ID.
                            customValueWriter.TemplateItemID = user.CustomFieldsValues[n].ID;
                        }

                        customValueWriter.Update();
                        bFound = true;
                        break;
                    }
                }

                if (bFound)
                {
                    // Matched values are done, and the rest of the loop body handles only
                    // unmatched ones.
                    n++;
                    continue;
                }

                // ---------------------------------------------------------
                // Getting here means we have a new element to insert in the list
                // ---------------------------------------------------------
                if (user.CustomFieldsValues[n].ID == 0)
                {
                    //set templateitemID
                    // -------------------------------------------------------------
                    // get the templateitem for all users the one with templateID = 0
                    // -------------------------------------------------------------
                    CustomFieldTemplateItemWriter templItemwriter = new CustomFieldTemplateItemWriter();
                    // Same find-or-create of the global template item as in the matched case
                    // above.
                    templItemwriter.LoadByDesignerItemIDAndCustomFieldTemplateID(user.CustomFieldsValues[n].DesignerItemID, 0);

                    if (templItemwriter.ID < 1)
                    {
                        templItemwriter.DesignerItemID = user.CustomFieldsValues[n].DesignerItemID;

                        CustomFieldDesignerItemWriter designerWriter = new CustomFieldDesignerItemWriter();
                        designerWriter.LoadByID(user.CustomFieldsValues[n].DesignerItemID);

                        templItemwriter.DefaultValue = designerWriter.DefaultValue != null ? designerWriter.DefaultValue : user.CustomFieldsValues[n].DefaultValue;
                        templItemwriter.TemplateID = 0;
                        templItemwriter.Required = user.CustomFieldsValues[n].Required;
                        templItemwriter.Visible = user.CustomFieldsValues[n].Visible;
                        templItemwriter.Update();
                    }

                    // load using templateItemID and objectID to be sure we Update if an templateItem is created already
                    customValueWriter.LoadCustomFieldValue(templItemwriter.ID, writer.ID);
                    // LoadCustomFieldValue reuses an existing row for this template item and user,
                    // if one exists, instead of inserting a duplicate. The template item is set
                    // only when none was found.
                    if (customValueWriter.ID < 1)
                    {
                        customValueWriter.TemplateItemID = (templItemwriter.ID);
                    }
                }
                else
                {
                    if (customValueWriter.ID < 1)
                    {
                        // The template item ID is assigned only when the writer has no loaded row.
                        customValueWriter.TemplateItemID = (user.CustomFieldsValues[n].ID);
                    }
                }

                // A new row is tied to the saved user. A loaded row keeps its ObjectID.
                if (customValueWriter.ObjectID == 0) customValueWriter.ObjectID = writer.ID;
                customValueWriter.Namespace = "User";
                customValueWriter.Value = user.CustomFieldsValues[n].DefaultValue;

                customValueWriter.Update();

                n++;
            }

            //Loads the user template to find out which custom field template to load.
            var oUserTemplate = new UserTemplate();
            // Stays 0 when the user has no template or no localized template is found. Pass two
            // then does nothing unless a template with ID 0 loads with a positive ID.
            Int32 iLocalCustomFieldTemplateID = 0;            
            
            if (writer.UserTemplateID > 0)
            {
                oUserTemplate.LoadByID(writer.UserTemplateID);

                for (Int32 i = 0; i < oUserTemplate.Items.Count; i++)
                {

                    // The template item "customFieldTemplateID" holds a GUID string. new Guid
                    // throws FormatException for a malformed value.
                    if (oUserTemplate.Items[i].FieldID == "customFieldTemplateID")
                    {
                        String strTempID = oUserTemplate.Items[i].DefaultValue != null ? oUserTemplate.Items[i].DefaultValue.ToString() : null;
                        if (!String.IsNullOrEmpty(strTempID))
                        {
                            Guid gCustomFieldTemplateID = new Guid(strTempID);
                            TemplateManager oTemplateMgr = new TemplateManager();
                            // First the application's template is found, then the localized custom
                            // field template with the same GUID beneath it. The ObjectID of that
                            // template is the local template ID.
                            TemplateBag oCustomFieldtemplate = oTemplateMgr.GetTemplateByObject(writer.OriginalApplicationID, "WelmeRel.VehicleTracker.VehicleTrackerApplication");
                            if (oCustomFieldtemplate != null)
                            {
                                TemplateBag oLocalCustomFieldtemplate = oTemplateMgr.GetTemplateByGuid(gCustomFieldTemplateID, oCustomFieldtemplate.ID);
                                if (oLocalCustomFieldtemplate != null)
                                {
                                    //We have the local custom field template ID, i.e. localized.
                                    iLocalCustomFieldTemplateID = oLocalCustomFieldtemplate.ObjectID;
                                }
                            }
                        }
                    }
                }
            }

            var oCustomFieldValueReader = new CustomFieldValueReader();
            var lstCustomFieldValues = new List<CustomFieldValueBag>();
            lstCustomFieldValues.AddRange(oCustomFieldValueReader.GetCustomFieldValueByObjectIDAndNamespace(writer.ID, "user"));
            var dctCustomFieldValues = new Dictionary<int, CustomFieldValueBag>();
            // Maps each designer item to a stored value. If two values share a designer item, the
            // later one in the list wins.
            for (int i = 0; i < lstCustomFieldValues.Count; i++)
            {
                var oCFValue = new CustomFieldValueWriter();
                oCFValue.LoadByID(lstCustomFieldValues[i].ID);
                var oCFTemplateItem = new CustomFieldTemplateItemWriter();
                oCFTemplateItem.LoadByID(oCFValue.TemplateItemID);

                int iDesignerItemID = oCFTemplateItem.DesignerItemID;
                if (iDesignerItemID > 0)
                {
                    if (dctCustomFieldValues.ContainsKey(iDesignerItemID))
                    {
                        dctCustomFieldValues[iDesignerItemID] = lstCustomFieldValues[i];
                    }
                    else
                    {
                        dctCustomFieldValues.Add(iDesignerItemID, lstCustomFieldValues[i]);
                    }
                }
            }

            var userTemplate = new CustomFieldTemplateWriter();
            userTemplate.LoadByID(iLocalCustomFieldTemplateID);
            // Each template item of the localized template that has a stored value for its
            // designer item takes over that value's TemplateItemID.
            if (userTemplate.ID > 0)
            {
                CustomFieldTemplateItemReader oCFTemplateItemReader = new CustomFieldTemplateItemReader();
                var lstTemplateItems = new List<CustomFieldTemplateItemBag>();
                lstTemplateItems.AddRange(oCFTemplateItemReader.GetCustomFieldTemplateItemsByTemplateID(userTemplate.ID));
                for (int i = 0; i < lstTemplateItems.Count; i++)
                {
                    if (dctCustomFieldValues.ContainsKey(lstTemplateItems[i].DesignerItemID))
                    {
                        CustomFieldValueWriter oCustomFieldValue = new CustomFieldValueWriter();
                        oCustomFieldValue.LoadByID(dctCustomFieldValues[lstTemplateItems[i].DesignerItemID].ID);
                        oCustomFieldValue.TemplateItemID = lstTemplateItems[i].ID;
                        oCustomFieldValue.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Every server command in this class goes through this method. Callers ignore the returned
        /// result.
        /// </summary>
        private GenericCmd _cmdToServer(FRCMD cmd)
        {
            GenericCmd result;
            WelmeRelClientDirect.Execute(cmd, out result);
            return result;
        }

        /// <summary>
        /// Rules: a user cannot be its own default vehicle; a vehicle already driven by someone
        /// else throws with both names; a driver belongs to one vehicle, so coupling clears the
        /// previous one; and no default vehicle decouples any current one. Example: driver 10 on
        /// vehicle 20 picks free vehicle 30. Then 20 is cleared, 30 is set, VehiclesAffected is
        /// [20, 30] and DriverCoupled is true.
        /// </summary>
        private SetDriverResult m_SetDriverInfo(WelmeRel.Online.Directory.ViewBags.UserBag user,
                                                WelmeRel.Online.GateUser writer)
        {
            SetDriverResult result = new SetDriverResult();

            if (writer.ID == user.DriverInfo.DefaultVehicleID)
            {
                throw new InvalidOperationException(string.Format("Cannot set self as \'Default vehicle\'"));
            }

            //
            //We need to check that the default driver is allowed to be coupled to the vehicle, does the computer already have a driver.
            //
            GateUser vehicle = new GateUser();
            if (user.DriverInfo.DefaultVehicleID > 0)
            {
                vehicle.LoadByID(user.DriverInfo.DefaultVehicleID);

                if (vehicle.DefaultDriverUserID > 0 && vehicle.DefaultDriverUserID != writer.ID)
                {
                    GateUser driver = new GateUser();
                    driver.LoadByID(vehicle.DefaultDriverUserID);
                    throw new InvalidOperationException(string.Format("{0} is assigned to {1}", vehicle.Name, driver.Name));
                }

                // Re-saving with the same vehicle already coupled changes nothing and leaves the
                // result empty.
                if (vehicle.DefaultDriverUserID != writer.ID)
                {
                    //Clear driver from the old vehicle, the driver only belongs to one computer.
                    GateUser oldDriversVehicle = new GateUser();
                    // Any vehicle still holding this driver is cleared before the new coupling is
                    // written.
                    oldDriversVehicle.LoadByDefaultDriverID(writer.ID);

                    if (oldDriversVehicle.ID > 0)
                    {
                        oldDriversVehicle.DefaultDriverUserID = 0;
                        oldDriversVehicle.Update();

                        result.VehiclesAffected.Add(oldDriversVehicle.ID);
                    }

                    vehicle.DefaultDriverUserID = writer.ID;
                    vehicle.Update();

                    result.VehiclesAffected.Add(vehicle.ID);

                    result.DriverCoupled = true;
                }
            }
            else
            {
                // No positive default vehicle means decoupling. The vehicle that currently has
                // this driver, if any, is cleared.
                vehicle.LoadByDefaultDriverID(writer.ID);
                if (vehicle.ID > 0)
                {
                    vehicle.DefaultDriverUserID = 0;
                    vehicle.Update();

                    result.DriverDecoupled = true;
                    result.VehiclesAffected.Add(vehicle.ID);
                }
            }

            return result;
        }

        /// <summary>
        /// A value writes a double attribute, and null removes it. dctAtt gets the attribute or
        /// null, so the later push sets or clears it. Example: 7.5 stores ExpectedFuelConsumption =
        /// 7.5, and null removes the attribute and pushes null.
        /// </summary>
        private void m_SetExpectedFuelConsumption(int iUserID, double? dblExpectedFuelConsumption,
                                            Dictionary<string, AttributeBase> dctAtt)
        {
            var writer = new UserAttributeWriter();
            writer.LoadByID(iUserID);

            string strAttrName = "ExpectedFuelConsumption";

            if (dblExpectedFuelConsumption.HasValue)
            {
                var expectedFuelConsumption = new Attribute<double>(strAttrName, dblExpectedFuelConsumption.Value);
                dctAtt[expectedFuelConsumption.Name] = expectedFuelConsumption;
                writer.Add(expectedFuelConsumption);
            }
            else
            {
                dctAtt["ExpectedFuelConsumption"] = null;
                writer.Remove(strAttrName);
            }

            writer.Update();
        }
        
        /// <summary>
        /// The colour is stored without '#' only if it is six hex digits and not "000000". Null,
        /// empty, black or malformed input removes the attribute. Example: "#FF8800" stores
        /// "FF8800", while "#FFF" (three characters) removes it. An icon ID above 0 is stored,
        /// otherwise it is removed. Each change is also recorded in dctAtt.
        /// </summary>
        private void m_SetMarker(WelmeRel.Online.Directory.ViewBags.UserBag user, WelmeRel.Online.GateUser writer, 
            Dictionary<string, AttributeBase> dctAtt)
        {            
            string strColor = String.IsNullOrEmpty(user.MarkerColor) ? "000000" : user.MarkerColor.Replace("#", "");
            Int32 iTmp;

            var writerUserAttr = new UserAttributeWriter();
            writerUserAttr.LoadByID(writer.ID);

            // Each two-character pair must parse as hex. The parsed numbers are discarded, since
            // only validity matters.
            if (strColor != "000000" && strColor.Length == 6
                && Int32.TryParse(strColor.Substring(0, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iTmp)
                && Int32.TryParse(strColor.Substring(2, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iTmp)
                && Int32.TryParse(strColor.Substring(4, 2), NumberStyles.HexNumber, NumberFormatInfo.InvariantInfo, out iTmp))
            {
                var markerColor = new Attribute<string>("MarkerColor", strColor);

                dctAtt[markerColor.Name] = markerColor;

                writerUserAttr.Add<string>(markerColor);
            }
            else
            {
                dctAtt["MarkerColor"] = null;
                writerUserAttr.Remove("MarkerColor");
            }

            // Persists the colour change before the icon is handled.
            writerUserAttr.Update();

            if (user.MarkerIconID > 0)
            {
                var markerIcon = new Attribute<int>("MarkerIconID", user.MarkerIconID);

                dctAtt[markerIcon.Name] = markerIcon;
                writerUserAttr.Add<int>(markerIcon);
            }
            else
            {
                dctAtt["MarkerIconID"] = null;
                writerUserAttr.Remove("MarkerIconID");
            }

            writerUserAttr.Update();
        }
        
        private void m_SetPhoneNumberAndEmail(int iApplicationID, WelmeRel.Online.Directory.ViewBags.UserBag user, WelmeRel.Online.GateUser writer)
        {
            // Both inputs are checked before ConfigureEntities. An invalid email throws
            // InvalidUserException and nothing is configured.
            MSISDN msisdn = MSISDN.Parse(user.Details.PhoneNumber);
            ValidateEmailAddress(user.Details.Email);

            writer.ConfigureEntities(new WelmeRel.Online.GateUser.UserConfiguration(null, msisdn, user.Details.Email, null, iApplicationID));
        }

        /// <summary>
        /// Role IDs are parsed from strings, and a non-numeric entry throws. A new user is added to
        /// the application with its roles through the handler, and a missing handler throws
        /// IsNewException. For an existing user, membership in each application role is added or
        /// removed to match the posted list. Master roles are skipped, and so are roles outside the
        /// mask's "roles" list when it has one.
        /// </summary>
        private void m_SetRoles( int iApplicationID, UserBag user, WelmeRel.Online.GateUser writer
                                , UserTemplateBag accessMask
                                )
        {
            List<Int32> roleIds = user.Roles.ConvertAll(s=>Convert.ToInt32(s));
            if (user.ID == 0)
            {
                if (_addUserToApplication != null)
                {
                    _addUserToApplication(writer, roleIds);
                }
                else
                {
                    throw new IsNewException("New User needs to be added to an application prior adding roles.");
                }
            }
            else
            {
                List<Int32> aroleIds = null;
                if (accessMask != null && accessMask.Items != null)
                {
                    // Only modify the attributes that the user performing the action has rights
                    // to see and modify.
                    if (accessMask.Items.ContainsKey("roles") && accessMask.Items["roles"].DefaultValue != null)
                    {
                        // The mask only restricts when its DefaultValue is a List<String>. Any
                        // other type leaves aroleIds null, which means no restriction.
                        List<String> stringvalues = accessMask.Items["roles"].DefaultValue as List<String>;
                        if (stringvalues != null)
                        {                            
                            aroleIds = stringvalues.ConvertAll(s => Convert.ToInt32(s));
                        }
                    }
                }

                var privMan = new PrivilegeManager();
                foreach( RoleTag tag in privMan.GetRoles(iApplicationID) )
                {
                    // Example: posted ["3"], user currently in role 4, mask lists ["3"]. The user
                    // is added to 3, and role 4 is left untouched because the mask excludes it.
                    if( aroleIds == null || aroleIds.Contains(tag.ID))
                    {
                        // Do only perform add/remove operations of roles that is not one of the
                        // default. As of now there is only one default role; GroupManager.
                        if (tag.Kind != RoleTagKind.Master) // Privitix.Directory.Security.RoleTagKind
                        {
                            RoleTagWriter writerTag = null;
                            // A RoleTagWriter is loaded only when membership actually changes, so
                            // unchanged roles are not written.
                            bool bIsInTag = tag.IsInTag(writer.ID);
                            if (roleIds.Contains(tag.ID) && !bIsInTag)
                            {
                                // User is member of role, add him to the writer.
                                writerTag = new RoleTagWriter();
                                writerTag.LoadByID(tag.ID);
                                writerTag.UserIDs.Add(writer.ID);                            
                            }
                            else if (!roleIds.Contains(tag.ID) & bIsInTag)
                            {
                                // User is not a member of that role, remove him from it.
                                writerTag = new RoleTagWriter();
                                writerTag.LoadByID(tag.ID);
                                writerTag.UserIDs.Remove(writer.ID);                            
                            }

                            if( writerTag != null )
                                writerTag.Update();                        
                        }
                    }
                }
            }
        }

        private void m_SetTrackRecorder(UserBag user, GateUser writer)
        {
            // Sends every track recorder setting for the user in one command.
            var cmd = new SetTrackRecorderCmdBuilder(writer.ID);

            cmd.NewSetting("RestartTime", user.TrackRecorder.RestartTime);
            cmd.NewSetting("RestartDistance", user.TrackRecorder.RestartDistance);
            cmd.NewSetting("RestartInterval", user.TrackRecorder.RestartInterval);
            cmd.NewSetting("RestartIntervalOffset", user.TrackRecorder.RestartIntervalOffset);
            cmd.NewSetting("TimeFilter", user.TrackRecorder.TimeFilter);
            cmd.NewSetting("SmsTimeFilter", user.TrackRecorder.SmsTimeFilter);
            cmd.NewSetting("DistanceFilter", user.TrackRecorder.DistanceFilter);
            cmd.NewSetting("SpeedFilter", user.TrackRecorder.SpeedFilter);
            // The boolean Motion is sent as 1 or 0 in double form, like the other numeric
            // settings.
            cmd.NewSetting("Motion", user.TrackRecorder.Motion ? 1D : 0D);
            cmd.NewSetting("DirectionFilter", user.TrackRecorder.DirectionFilter);
            cmd.NewSetting("DirectionThreshold", user.TrackRecorder.DirectionThreshold);

            _cmdToServer(cmd);
        }
        
        private void m_SetTags(int iApplicationID, WelmeRel.Online.Directory.ViewBags.UserBag user, WelmeRel.Online.GateUser writer,
                                UserTemplateBag accessMask
                                )
        {
            //Set tags.
            List<int> tagIds = user.Tags.ConvertAll(s => Convert.ToInt32(s));

            List<Int32> atagIds = null;
            if (accessMask != null && accessMask.Items != null)
            {
                // Only modify the attributes that the user performing the action has rights
                // to see and modify.
                if (accessMask.Items.ContainsKey("tags") && accessMask.Items["tags"].DefaultValue != null )
                {
                    List<String> stringvalues = accessMask.Items["tags"].DefaultValue as List<String>;
                    if (stringvalues != null)
                    {
                        // A non-numeric entry in the mask list throws here.
                        atagIds = stringvalues.ConvertAll(s => Convert.ToInt32(s));
                    }
                }
            }

            UserTagReader uReader_ = new UserTagReader();
            foreach (var tag in uReader_.GetByApplication(iApplicationID))
            {
                if (atagIds == null || atagIds.Contains(tag.ID))
                {
                    UserTagWriter writerTag = null;
                    // Current membership comes from the tag bag returned by the reader, not from a
                    // reload.
                    bool bIsInTag = tag.UsersIDs.Contains(writer.ID);
                    if (tagIds.Contains(tag.ID) && !bIsInTag)
                    {
                        //user is member of tag, add him to the writer
                        writerTag = new UserTagWriter();
                        writerTag.LoadByID(tag.ID);
                        writerTag.UserIDs.Add(writer.ID);
                    }
                    else if (!tagIds.Contains(tag.ID) & bIsInTag)
                    {
                        //user is not a member of tag, remove him from the writer
                        writerTag = new UserTagWriter();
                        writerTag.LoadByID(tag.ID);
                        writerTag.UserIDs.Remove(writer.ID);
                    }
                    if (writerTag != null)
                        writerTag.Update();
                }
            }
        }

        private void m_RemoveUserImages(int userId)
        {
            // Deletes every image row of the user in one call.
            UserImageDataWriter.RemoveAllForUser(userId);
        }

        /// <summary>
        /// Flagged images are deleted first, even when nothing new is uploaded. An upload is
        /// validated, then any base64 header is stripped. The image is turned into a bitmap and
        /// passed through GenerateThumbnail with 2048×2048 bounds, and that result again with
        /// 384×384 bounds. It is stored as the user's primary image.
        /// </summary>
        private void m_SetImages(UserBag user, int userId)
        {
            IEnumerable<int> ids = UserImageValidator.GetImageIdsMarkedForDeletion(user.Images);

            UserImageDataWriter.RemoveMany(userId, ids);

            if (String.IsNullOrEmpty(user.UserImageFileBase64))
                return;

            // Invalid data throws, which aborts SaveUser's transaction.
            if (!UserImageValidator.ValidateBase64Image(user.UserImageFileBase64))
                throw new Exception("Invalid image");

            user.UserImageFileBase64 = UserImageValidator.RemoveBase64Headers(user.UserImageFileBase64);

            var originalImg = UserImageEncoder.ConvertToBitmap(user.UserImageFileBase64);
            var fullSizeImage = UserImageEncoder.GenerateThumbnail(originalImg, 2048, 2048);
            // The thumbnail is made from the full-size result, not from the original bitmap.
            var thumbnailImage = UserImageEncoder.GenerateThumbnail(fullSizeImage, 384, 384);


            var writer = new UserImageDataWriter();

            writer.Image = UserImageEncoder.ConvertToBase64(fullSizeImage);
            writer.Thumbnail = UserImageEncoder.ConvertToBase64(thumbnailImage);
            writer.UserId = userId;
            writer.CreatedAt = DateTime.UtcNow;
            // Width and height are those of the full-size image that is stored, not of the upload.
            writer.Width = fullSizeImage.Size.Width;
            writer.Height = fullSizeImage.Size.Height;
            writer.IsPrimaryImage = true;
            
            writer.Update();
        }

        /// <summary>
        /// Runs only for users whose original application differs from the current one. It flags
        /// the bag as not original and records the original template with that app's name. It then
        /// looks for a template in the current app that shares the original's TemplateGuid and
        /// records it as "loaderUserTemplate".
        /// </summary>
        private void m_ValidateUserTemplate(int iApplicationID, int iOriginalApplicationID, int iUserTemplateID, ViewBags.UserBag user)
        {
            if (iApplicationID != iOriginalApplicationID)
            {
                var app = new Application();
                app.LoadByID(iOriginalApplicationID);

                user.IsOriginalApplication = false;

                user.EditableInfo.Add("userTemplate", new EditableInfo
                {
                    ID = iUserTemplateID,
                    ApplicationID = app.ID,
                    ApplicationName = app.Name
                });

                var usertemplate = new UserTemplate();
                usertemplate.LoadByID(iUserTemplateID);

                var templateManager = new TemplateManager();
                var originalTemplate = templateManager.GetTemplateByObject(iUserTemplateID, typeof(Online.Directory.UserTemplate).FullName);
                if (originalTemplate != null)
                {
                    TemplateBag template = null;

                    var userReader = new UserTemplateReader();
                    var list = new List<UserTemplateBag>(userReader.GetUserTemplates(iApplicationID));
                    // template is reset to null after each non-match, so after the loop it is
                    // non-null only when a matching GUID was found.
                    foreach (var userTemplate in list)
                    {
                        template = templateManager.GetTemplateByObject(userTemplate.ID, typeof(Online.Directory.UserTemplate).FullName);
                        if (template != null && template.TemplateGuid.Equals(originalTemplate.TemplateGuid))
                        {
                            break;
                        }
                        template = null;
                    }

                    if (template != null)
                    {
                        var loadApp = new Application();
                        loadApp.LoadByID(iApplicationID);

                        user.EditableInfo.Add("loaderUserTemplate", new EditableInfo
                        {
                            ID = template.ObjectID,
                            ApplicationID = loadApp.ID,
                            ApplicationName = loadApp.Name
                        });
                    }
                }
            }
            else
            {
                // Same-application users are just flagged as original, with no EditableInfo added.
                user.IsOriginalApplication = true;
            }
        }

        private void m_ValidateDeviceMapper(int iApplicationID, int iOriginalApplicationID, int iDeviceMapperID, int iIdx, ViewBags.UserBag user)
        {
            // Nothing is recorded for an empty slot (mapper 0) or when viewed from the original
            // app.
            if (iDeviceMapperID > 0 && iApplicationID != iOriginalApplicationID)
            {
                var app = new Application();
                app.LoadByID(iOriginalApplicationID);
                user.EditableInfo.Add("deviceMapper" + iIdx, new EditableInfo
                {
                    ID = iDeviceMapperID,
                    ApplicationID = app.ID,
                    ApplicationName = app.Name
                });
            }
        }

        private void m_ValidateAccumulators(int iApplicationID, int iOriginalApplicationID, ViewBags.UserBag user)
        {
            if (iApplicationID != iOriginalApplicationID)
            {
                var app = new Application();
                app.LoadByID(iOriginalApplicationID);
                // The entry's ID is 0, so it only carries the original application's ID and name.
                user.EditableInfo.Add("accumulators", new EditableInfo
                {
                    ID = 0,
                    ApplicationID = app.ID,
                    ApplicationName = app.Name
                });
            }
        }

        #endregion
        #region Batch Upload

        /// <summary>
        /// Batch update of users.
        /// </summary>
        /// <param name="iAppID">Application id</param>
        /// <param name="lstUserUpdates">List containing the user update.</param>
        /// <returns>Batch update result.</returns>
        public BatchUpdateResult BatchUpdateUsersProperties(int iAppID, List<UserUpdateBag> lstUserUpdates)
        {
            // Each user is looked up by username and updated in its own transaction, so one
            // failure does not undo the others. Unknown usernames go to the not-found list. Any
            // other exception is reported as "username: message". Only users updated without error
            // are disconnected, all in one command at the end.
            List<string> lstErrors = new List<string>();
            List<string> lstNotFoundUsers = new List<string>();
            List<int> lstToDisconnect = new List<int>(); 

            foreach (UserUpdateBag updatedUser in lstUserUpdates)
            {
                GateUser gateUser = new GateUser();
                try
                {
                    gateUser.LoadByUsername(updatedUser.Username);

                    this.m_updateUser(iAppID, gateUser, updatedUser);
                    lstToDisconnect.Add(gateUser.ID);
                }
                catch (UserNotFoundException)
                {
                    lstNotFoundUsers.Add(updatedUser.Username);
                }
                catch (Exception e)
                {
                    lstErrors.Add(updatedUser.Username + ": " + e.Message);
                }
            }

            m_DisconnectUsersAfterBatchUpdate(lstToDisconnect);

            return new BatchUpdateResult(lstNotFoundUsers, lstErrors);
            
        }

        /// <summary>
        /// Batch update of users' devices.
        /// </summary>
        /// <param name="iAppID">Application ID.</param>
        /// <param name="info">Device settings for each device slot.</param>
        /// <param name="lstDevicesUpdateBags">List containing the devices update per user.</param>
        /// <returns>Batch update result.</returns>
        public BatchUpdateResult BatchUpdateUsersDevices(int iAppID, BatchDevicesUpdateInfoBag info, List<BatchDevicesUpdateBag> lstDevicesUpdateBags)
        {
            // m_updateUserDevices returns false for an unknown username. bUpdated is true only
            // when a device was added or updated, so a user whose only change was a removal is not
            // disconnected here.
            List<string> lstErrors = new List<string>();
            List<string> lstNotFoundUsers = new List<string>();
            List<int> lstToDisconnect = new List<int>();

            foreach (BatchDevicesUpdateBag device in lstDevicesUpdateBags)
            {
                try
                {
                    bool bUpdated;
                    int iUserID;
                    if (!this.m_updateUserDevices(iAppID, info, device, out bUpdated, out iUserID))
                    {
                        lstNotFoundUsers.Add(device.Username);
                    }
                    else if (bUpdated)
                    {
                        lstToDisconnect.Add(iUserID);
                    }
                }
                catch (Exception exc)
                {
                    lstErrors.Add(device.Username + ": " + exc.Message);
                }
            }

            m_DisconnectUsersAfterBatchUpdate(lstToDisconnect);

            return new BatchUpdateResult(lstNotFoundUsers, lstErrors);
        }

        private void m_DisconnectUsersAfterBatchUpdate(List<int> lstUserIDs)
        {
            // An empty list sends no command.
            if (lstUserIDs.Count > 0)
            {
                _cmdToServer(
                    new DisconnectDeviceCmdBuilder(
                        lstUserIDs.ToArray(),
                        DisconnectDeviceCmdBuilder.DisconnectTypeIntArr.UserIDs)
                    );
            }
        }

        /// <param name="batchDevInfo"></param>
        /// <param name="batchUpdatedBag"></param>
        /// <param name="iAppID">Application id</param>
        /// <param name="bUpdated">Output, have been modified</param>
        /// <returns>Whether the user was found.</returns>
        private bool m_updateUserDevices(int iAppID, BatchDevicesUpdateInfoBag batchDevInfo,
            BatchDevicesUpdateBag batchUpdatedBag, out bool bUpdated, out int iUserID)
        {
            // The user comes from the in-memory store, not the database. The edit script is
            // triggered before any device command, with the stored IMEIs as "before" and the batch
            // IMEIs as "after", while keeping the existing device IDs. Then slots 1..3 are mapped
            // to device list indexes 0..2. Returns false only when the username is not in the
            // store.
            bUpdated = false;
            iUserID = 0;
            UserDataBag user = UserDataStore.GetInstance().GetByUsername(batchUpdatedBag.Username);

            if (user != null)
            {
                iUserID = (Int32)user.ID;
                var userBag = new GateUserBag((Int32)user.ID, user.Username, user.Name, user.Surname, user.Description,
                                              user.LastTransport, user.Email,
                                              user.DeviceActivity, user.TrackPoint,
                                              user.Attributes.Values.ToList());

                var container =
                    new DeviceClickScriptContainer
                        {
                            Dev1ID = user.Devices.Count > 0 ? user.Devices[0].ID : 0,
                            Dev1IMEI = user.Devices.Count > 0 ? user.Devices[0].IMEI : string.Empty,
                            Dev2ID = user.Devices.Count > 1 ? user.Devices[1].ID : 0,
                            Dev2IMEI = user.Devices.Count > 1 ? user.Devices[1].IMEI : string.Empty,
                            Dev3ID = user.Devices.Count > 2 ? user.Devices[2].ID : 0,
                            Dev3IMEI = user.Devices.Count > 2 ? user.Devices[2].IMEI : string.Empty,
                        };
                var containerNext =
                    new DeviceClickScriptContainer
                        {
                            Dev1ID = user.Devices.Count > 0 ? user.Devices[0].ID : 0,
                            Dev1IMEI = batchUpdatedBag.Get(1).DeviceIMEI,
                            Dev2ID = user.Devices.Count > 1 ? user.Devices[1].ID : 0,
                            Dev2IMEI = batchUpdatedBag.Get(2).DeviceIMEI,
                            Dev3ID = user.Devices.Count > 2 ? user.Devices[2].ID : 0,
                            Dev3IMEI = batchUpdatedBag.Get(3).DeviceIMEI,
                        };

                var scriptContainer = m_createEditUserClickScriptContainer( iAppID, userBag, container );
                m_createEditUserClickScriptPublisher( iAppID, scriptContainer, userBag, containerNext )
                    .TriggerEdit();

                // Example: a user with one device, and batch info with definition 0 for slot 1 and
                // definition 5 for slot 2. Slot 1's device is removed and slot 2 gets a new
                // device. A slot with no device and definition 0 is left alone.
                for (int i = 1; i < 4; i++)
                {
                    BatchDeviceInfo deviceDetails = batchDevInfo.Get(i);
                    DeviceUpdateBag updateBag = batchUpdatedBag.Get(i);

                    // A slot that has a device and a batch definition is updated.
                    if (user.Devices.Count > i - 1 && deviceDetails.DeviceDefinitionID > 0)
                    {
                        this.m_updateDevice(deviceDetails, updateBag, user.Devices[i - 1]);
                        bUpdated = true;
                    }
                    else if (user.Devices.Count > i - 1 && deviceDetails.DeviceDefinitionID == 0)
                    {
                        // Definition 0 on an existing slot removes its device.
                        this._cmdToServer(new RemoveDeviceCmdBuilder(user.Devices[i - 1].ID));
                    }
                    else if(deviceDetails.DeviceDefinitionID != 0)
                    {
                        // A slot without a device but with a definition gets a new device.
                        this.m_addDevice((Int32)user.ID, deviceDetails, updateBag);
                        bUpdated = true;
                    }
                }
                // No attributes changed in this path, so only the static and dynamic store data
                // are pushed.
                m_updateStore((Int32)user.ID, new Dictionary<string, AttributeBase>());
                return true;
            }
            return false;
        }

        private void m_updateDevice(BatchDeviceInfo devAction, DeviceUpdateBag devUpdateBag, DeviceBag devBag)
        {
            // IMEI and phone number are replaced only when the batch row supplies them. Name and
            // connection settings stay as on the existing device. Protocol, profile, mapper and
            // definition come from the batch slot settings. A null one-wire list becomes an empty
            // one.
            UpdateDeviceCmdBuilder updateDeviceCmd = new UpdateDeviceCmdBuilder(devBag.ID, devBag.Name,
                devUpdateBag.ContainsDeviceIMEI ? devUpdateBag.DeviceIMEI : devBag.IMEI,
                devUpdateBag.ContainsDevicePhoneNumber ? MSISDN.Parse(devUpdateBag.DevicePhoneNumber) : devBag.MSISDN,
                null, devBag.StaticIP, devBag.StaticPort, devBag.APN, devBag.GPRSUsername, devBag.GPRSPassword,
                devAction.DeviceDefinition.ProtocolIDWrapper,
                devAction.ProfileID,
                devAction.MsgFieldDictionaryID,
                devAction.DeviceDefinitionID, devBag.MobileNetworkID, devBag.DevicePassword, devBag.HidePosition,
                devBag.OneWireVariables != null ? devBag.OneWireVariables.ToList() : new List<OneWireBag>());

            _cmdToServer(updateDeviceCmd);
        }

        private void m_addDevice(Int32 iOwnerID, BatchDeviceInfo devAction, DeviceUpdateBag devInfo)
        {
            // The new device is named after the definition's Name. Its connection settings are
            // left null, 0 or false, and it has no one-wire variables.
            AddDeviceCmdBuilder addDeviceCmd = new AddDeviceCmdBuilder(iOwnerID, devAction.DeviceDefinition.Name, devInfo.DeviceIMEI,
                MSISDN.Parse(devInfo.DevicePhoneNumber),
                null, null, 0, null, null, null, devAction.DeviceDefinition.ProtocolIDWrapper,
                devAction.ProfileID,
                devAction.MsgFieldDictionaryID,
                devAction.DeviceDefinitionID, 0, null, false,
                new List<OneWireBag>());

            _cmdToServer(addDeviceCmd);
        }

        /// <summary>
        /// Applies a batch update to a single user.
        /// </summary>
        /// <param name="iAppID"></param>
        /// <param name="user"></param>
        /// <param name="updatedUser"></param>
        private void m_updateUser(int iAppID, GateUser user, UserUpdateBag updatedUser)
        {
            // Only fields whose Contains flag is set are applied. The "before" snapshot is taken
            // before any change. Devices are not changed here, so the same device container is
            // used for both script snapshots. The store refresh runs after the commit, outside the
            // transaction.
            var dctAtt = new Dictionary<string, AttributeBase>();

            using (AutoTransaction tx = new AutoTransaction())
            {
                // Loading the current devices of the user for the edit script.
                var user2 = UserDataStore.GetInstance().GetByID(user.ID);
                DeviceClickScriptContainer container =
                    new DeviceClickScriptContainer
                        {
                            Dev1ID = user2.Devices.Count > 0 ? user2.Devices[0].ID : 0,
                            Dev1IMEI = user2.Devices.Count > 0 ? user2.Devices[0].IMEI : string.Empty,
                            Dev2ID = user2.Devices.Count > 1 ? user2.Devices[1].ID : 0,
                            Dev2IMEI = user2.Devices.Count > 1 ? user2.Devices[1].IMEI : string.Empty,
                            Dev3ID = user2.Devices.Count > 2 ? user2.Devices[2].ID : 0,
                            Dev3IMEI = user2.Devices.Count > 2 ? user2.Devices[2].IMEI : string.Empty,
                        };
                var scriptContainer = m_createEditUserClickScriptContainer( iAppID, user.ToBag(), container );

                if (updatedUser.ContainsName)
                {
                    user.Name = updatedUser.Name;
                }
                if (updatedUser.ContainsDriverId)
                {
                    user.DriverID = updatedUser.DriverID;
                }
                if (updatedUser.ContainsDescription)
                {
                    user.Description = updatedUser.Description;
                }
                if (updatedUser.ContainsExpectedFuelConsumption)
                {
                    m_SetExpectedFuelConsumption(user.ID, updatedUser.ExpectedFuelConsumption, dctAtt);
                }
                if (updatedUser.ContainsPassword)
                {
                    user.Password = updatedUser.Password;
                }
                if (updatedUser.ContainsPhoneNumber || updatedUser.ContainsEmail)
                {
                    // ConfigureEntities needs both values, so the missing one is filled from the
                    // store. Example: a row with only an email keeps the stored phone number.
                    if (!updatedUser.ContainsPhoneNumber) updatedUser.PhoneNumber = user2.PhoneNumber;
                    if (!updatedUser.ContainsEmail) updatedUser.Email = user2.Email;
                    MSISDN userMsdn = MSISDN.Parse(updatedUser.PhoneNumber);
                    ValidateEmailAddress(updatedUser.Email);
                    user.ConfigureEntities(new WelmeRel.Online.GateUser.UserConfiguration(null, userMsdn, updatedUser.Email, null, iAppID));
                }
                if (updatedUser.ContainsSurname)
                {
                    user.Surname = updatedUser.Surname;
                }

                // All changed fields are written at once, before the edit script reads the "after"
                // state.
                user.Update();

                var scriptContainerPublisher = m_createEditUserClickScriptPublisher( iAppID, scriptContainer, user.ToBag(), container);
                
                scriptContainerPublisher.TriggerEdit();

                tx.Commit();
            }
            m_updateStore(user.ID, dctAtt);
        }

        public static void ValidateEmailAddress(string strEmail)
        {
            // A null or empty address is accepted and nothing is stored about it here.
            if (string.IsNullOrEmpty(strEmail)) return;

            // Requires a non-empty local part of the listed characters, an '@', and a domain of
            // one or more dot-separated labels of letters, digits and hyphens.
            Regex oRegex = new Regex("^[a-zA-Z0-9.!#$%&’*+/=?^_`{|}~-]+@[a-zA-Z0-9-]+(?:\\.[a-zA-Z0-9-]+)*$");

            if (!oRegex.IsMatch(strEmail))
            {
                // Both SaveUser (through m_SetPhoneNumberAndEmail) and the batch update call this,
                // so an invalid address aborts either.
                throw new InvalidUserException("Invalid email address");
            }
        }

        #endregion
        #region props
        /// <summary>
        /// Set on every SaveUser call and read by m_SetRoles only for new users.
        /// </summary>
        private AddUserToApplicationHandler _addUserToApplication = null;

        /// <summary>
        /// Called with the new user and its role IDs. It must add the user to the application
        /// before roles can apply.
        /// </summary>
        public delegate void AddUserToApplicationHandler(WelmeRel.Online.GateUser user, IEnumerable<int> roles);

        #endregion
    }
}

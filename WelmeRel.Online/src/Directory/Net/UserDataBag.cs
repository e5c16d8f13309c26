/*
 * Combines a user's static data with optional dynamic data into one serializable object that is
 * also a subscribed push message. Static values are read straight from the static bag. Dynamic
 * values fall back to null, zero, an empty string, default(DateTime) or an empty collection when
 * no dynamic bag was supplied. Collection properties wrap their source in a read-only view that is
 * built on first access and kept in a private field. As a push message the bag is routed to its
 * user, and AcceptID delivers it only when the subscriber's view filter accepts that user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Privitix.Collections;
using Privitix.Geo;
using Privitix.Reflection;
using Privitix.DAO;
using Privitix.Serialization;
using Privitix.Nmea;
using Privitix.Message;
using Privitix.Directory;

using WelmeRel.Online.Command;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net.Http.Push;

namespace WelmeRel.Online.Directory.Net
{
	/// <summary>
	/// This bag contains all essential information about the user.
	/// </summary>
	[SerializeAttribute]
	public class UserDataBag : ISubscribedPushMessage {

		/// <summary>
		/// This field is not readonly because UpdateCustomField swaps in a new static bag.
		/// </summary>
		private GateUserStaticBag _staticBag;
		private readonly UserDynamicDataPushBag _dynamicBag; // NULL if no dynamic data is present for this user.
		/// <summary>
		/// This field and the cache fields below stay null until their property is first read.
		/// After that, each property keeps returning the same wrapper.
		/// </summary>
		private ReadOnlyDictionary<int, UserDynamicDataPushBag.MessageRecord> _recordData;
		private ReadOnlyDictionary<string, object> _properties;
		private ReadOnlyDictionary<string, AttributeBase> _attributes;
		private ReadOnlyList<GateMessageRecord> _gateMessageRecords;
		private ReadOnlyList<DeviceBag> _devices;
		private ReadOnlyDictionary<string, string> _customFieldsValue;

		/// <summary>
		/// Create an instance of UserDataBag that contains all the relevant information of a user
		/// </summary>
		/// <param name="staticBag">The static data of the user</param>
		/// <param name="dynamicData">The dynamic data of the user, or null if there is none</param>
		public UserDataBag(GateUserStaticBag staticBag, UserDynamicDataPushBag dynamicData) {
			_staticBag = staticBag;
			_dynamicBag = dynamicData;
		}

		/// <summary>
		/// Shares the source's static and dynamic bags. The cached wrappers start empty and are
		/// rebuilt on first access.
		/// </summary>
		protected UserDataBag(UserDataBag bag)
			: this(bag._staticBag, bag._dynamicBag) {}

		#region Serialization Properties

		[SerializeAttribute("id")]
		public long ID {
			get {
				return _staticBag.ID;
			}
		}

		[SerializeAttribute(OmitEmpty = true)]
		public TrackPoint TrackPoint {
			get {
				return _dynamicBag != null ? _dynamicBag.TrackPoint : null;
			}
		}

		[SerializeAttribute]
		public double CalculatedSpeed {
			get {
				// Zero is the speed reported when there is no dynamic data.
				return _dynamicBag != null ? _dynamicBag.CalculatedSpeed : 0;
			}
		}

		[SerializeAttribute]
		public ReadOnlyDictionary<int, UserDynamicDataPushBag.MessageRecord> RecordData {
			get {
				if (_recordData == null) {
					// The wrapper is created only once, so entries added to the dynamic bag's
					// dictionary later are not reflected by a new wrapper.
					_recordData = ContainsDynamicData
									  ? new ReadOnlyDictionary<int, UserDynamicDataPushBag.MessageRecord>(_dynamicBag.RecordData)
									  : new ReadOnlyDictionary<int, UserDynamicDataPushBag.MessageRecord>(
											new Dictionary<int, UserDynamicDataPushBag.MessageRecord>());
				}

				return _recordData;
			}
		}

		[SerializeAttribute]
		public ReadOnlyDictionary<string, object> Properties {
			get {
				if (_properties == null) {
					_properties = ContainsDynamicData
									  ? new ReadOnlyDictionary<string, object>(_dynamicBag.Properties)
									  : new ReadOnlyDictionary<string, object>(new Dictionary<string, object>());
				}

				return _properties;
			}
		}

		[SerializeAttribute]
		public ReadOnlyDictionary<string, AttributeBase> Attributes {
			get {
				return _attributes ?? (_attributes = !ContainsDynamicData
														 ? new ReadOnlyDictionary<string, AttributeBase>(new Dictionary<string, AttributeBase>())
														 : _attributes = new ReadOnlyDictionary<string, AttributeBase>(_dynamicBag.Attributes));
			}

		}

		#region Timestamp: Devices' Activities

		[SerializeAttribute]
		public DateTime DeviceActivity {
			get {
				// default(DateTime) (DateTime.MinValue) stands for an unknown device activity
				// time. AcceptID also falls back to it.
				return ContainsDynamicData ? _dynamicBag.DeviceActivity : default(DateTime);
			}
		}

		#endregion

		#region TransportProtocolLabel: Last Transport Used by User's Devices

		[SerializeAttribute("lastTransportProtocol")]
		public string LastTransport {
			get {
				return ContainsDynamicData ? _dynamicBag.LastTransport : "";
			}
		}

		#endregion

		#region Gate Message Records (notes, messages, etc)

		/// <summary>
		/// Unlike the neighbouring properties, this one carries no Serialize attribute.
		/// </summary>
		public ReadOnlyList<GateMessageRecord> GateMessageRecords {
			get {
				return _gateMessageRecords ??
					   (_gateMessageRecords = ContainsDynamicData
												  ? new ReadOnlyList<GateMessageRecord>(_dynamicBag.GateMessageRecords)
												  : new ReadOnlyList<GateMessageRecord>(new List<GateMessageRecord>()));
			}
		}

		#endregion

		#region User's Basic Info

		[SerializeAttribute]
		public string Username {
			get {
				return _staticBag.Username;
			}
		}

		[SerializeAttribute]
		public string Name {
			get {
				return _staticBag.Name;
			}
		}

		[SerializeAttribute]
		public string Surname {
			get {
				return _staticBag.Surname;
			}
		}

		[SerializeAttribute]
		public string Description {
			get {
				return _staticBag.Description;
			}
		}

		[SerializeAttribute("email")]
		public string Email {
			get {
				return _staticBag.Email;
			}
		}

		[SerializeAttribute("phoneNumber")]
		public string PhoneNumber {
			get {
				return _staticBag.PhoneNumber;
			}
		}

		#endregion

		#region All Device Descriptors

		[SerializeAttribute]
		public ReadOnlyList<DeviceBag> Devices
		{
			get {
				// The source is the static bag, so this list is built even when there is no
				// dynamic data.
				return _devices ??
					   (_devices =
						new ReadOnlyList<DeviceBag>(_staticBag.Devices));
			}
		}

		#endregion

		#region Driver ID

		[SerializeAttribute]
		public string DriverID {
			get {
				return _staticBag.DriverID;
			}
		}

		#endregion

		#region user template id

		[SerializeAttribute]
		public int UserTemplateID {
			get {
				return _staticBag.UserTemplateID;
			}
		}

		#endregion

		#region user icon

		[SerializeAttribute]
		public GateUserIconBag Icon {
			get {
				return _staticBag.Icon;
			}
		}

		#endregion

		#region custom fields
		[SerializeAttribute]
		public ReadOnlyDictionary<string, string> CustomFieldsValue
		{
			get
			{
				if (_customFieldsValue == null)
				{
					// This cache is cleared by UpdateCustomField when _staticBag is replaced.
					_customFieldsValue = new ReadOnlyDictionary<string, string>(_staticBag.CustomFieldsValue);
				}

				return _customFieldsValue;
			}
		}
		#endregion
		#region original application ID
		public int OriginalApplicationID {
			get {
				return _staticBag.OriginalApplicationID;
			}
		}
		#endregion
		#endregion

		#region Filter Subscription

		Route IPushMessage.Route {
			get {
				// Uses the same user route as the removal message, with the long ID cast to int.
				return Route.CreateUserRoute((int) ID);
			}
		}

		/// <summary>
		/// Accepts the user if it is in the view of the subscription
		/// </summary>
		/// <param name="session">The session of the subscriber</param>
		/// <param name="subscriptionID">Subscription ID</param>
		/// <returns>True if the user is in the view</returns>
		bool ISubscribedPushMessage.AcceptID(Session session, long subscriptionID) {
			// A positive subscription ID looks up the stored view filter for the session's
			// application. Zero or a negative ID uses a new NOPViewFilter instead of a lookup.
			var filter = subscriptionID > 0 ? ViewStore.GetSingleton().GetFilter(session.ApplicationID, (int) subscriptionID) : new NOPViewFilter();
			// No stored filter for that subscription means the user is not delivered.
			if (filter == null)
				return false;

			// The first time argument is the track point's UTC when a track point exists,
			// otherwise the device activity. For example, with no dynamic data both time arguments
			// are default(DateTime).
			return filter.IsInView((int) ID, TrackPoint != null ? TrackPoint.UTC : DeviceActivity, DeviceActivity);
		}

		#endregion

		/// <summary>
		/// Every dynamic-data fallback in this class depends on this check.
		/// </summary>
		public bool ContainsDynamicData
		{
			get { return _dynamicBag != null; }
		}

		#region internal modifiers

		internal void UpdateCustomField(string strLabel, string strValue)
		{
			// The static bag is replaced rather than changed in place, so the cached
			// _customFieldsValue is cleared to be rebuilt from the new values.
			this._staticBag = this._staticBag.UpdateCustomField(strLabel, strValue);
			this._customFieldsValue = null;
		}

		/// <summary>
		/// Builds a new GateUserStaticBag from the current values, so it includes any custom field
		/// changes made through UpdateCustomField.
		/// </summary>
		internal GateUserStaticBag GetStaticBag(){
			return new GateUserStaticBag(this._staticBag.ID, this._staticBag.Username, this._staticBag.Name, this._staticBag.Surname, this._staticBag.Description, this._staticBag.Email, this._staticBag.PhoneNumber, this._staticBag.Devices, this._staticBag.UserTemplateID, this._staticBag.Icon, this._staticBag.CustomFieldsValue, this._staticBag.DriverID, this._staticBag.OriginalApplicationID);
		}

		public override string ToString()
		{
			return string.Format("ID: {0} Name: {1}", ID, Name);
		}
		#endregion
	}
}

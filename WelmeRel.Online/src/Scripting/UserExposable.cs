using System;
using System.Collections.Generic;

using Privitix.Directory;
using Jint.Native;
using WelmeRel.CustomFields;
using System.Linq;


namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// Base scripting wrapper around a GateUserBag scoped to one application.
	/// </summary>
	[EditorDescription("Instance Properties:\r\nusername: string\r\nname: string\r\ndescription: string\r\nInstance Methods:\r\ngetTags(): Array of Tag objects (user's tags)")]
	public class UserExposable : Exposable
	{
		#region member variables

		/// <summary>
		/// User data
		/// </summary>
		protected WelmeRel.Online.Directory.GateUserBag _user;

		/// <summary>
		/// Application id in which this user operates
		/// </summary>
		protected int _iApplicationID;

		/// <summary>
		/// Needed in order to enumerate properties of object
		/// </summary>
		protected Jint.Native.IGlobal m_global;

		#endregion
		#region constructors
		/// <summary>
		/// constructor for creating user for user case
		/// </summary>
		public UserExposable(WelmeRel.Online.Directory.Net.UserDataBag udb, int iApplicationID, Jint.Native.IGlobal global)
			: this(new WelmeRel.Online.Directory.GateUserBag(
				Convert.ToInt32(udb.ID),
				udb.Username,
				udb.Name,
				udb.Surname,
				udb.Description,
				udb.LastTransport,
				udb.Email,
				udb.DeviceActivity,
				udb.TrackPoint,
				Privitix.Directory.DAO.AdminRight.Member, // default admin right
				udb.Attributes.Values.ToList(),
				udb.DriverID,
				udb.UserTemplateID,
				new Dictionary<string, string>(),
				udb.Devices.ToList(),
				udb.PhoneNumber,
				udb.Icon,
				udb.CustomFieldsValue.ToDictionary(x => x.Key, x => x.Value),
				udb.CalculatedSpeed,
				null,
				udb.OriginalApplicationID),
				iApplicationID,
				global)
		{
		}

		// expected fuel consumption
		private double m_dblExpFuelCons = -1;

		/// <summary>
		/// m_global is needed to build JS arrays and wrapped objects in getTags.
		/// </summary>
		public UserExposable(WelmeRel.Online.Directory.GateUserBag user, int iApplicationID, Jint.Native.IGlobal global)
		{
			_user = user;
			_iApplicationID = iApplicationID;
			m_global = global;
		}
		#endregion

		#region Public exposables

		/// <summary>
		/// Retrieve the username
		/// </summary>
		[CustomEditorInputElement(EditorInputElement.Extern)]
		[EditorDescription("Username of the current user.")]
		public virtual string username
		{
			get { return _user.Username; }
		}

		/// <summary>
		/// Retrieve the id
		/// </summary>
		[CustomEditorInputElement(EditorInputElement.None)]
		public int id
		{
			get { return _user.Id; }
		}

		/// <summary>
		/// Name of user
		/// </summary>
		[CustomEditorInputElement(EditorInputElement.None)]
		[EditorDescription("Name of the current user.")]
		public string name
		{
			get { return _user.Name; }
		}

		/// <summary>
		/// Description of user
		/// </summary>
		[CustomEditorInputElement(EditorInputElement.None)]
		[EditorDescription("Description of the current user.")]
		public string description
		{
			get { return _user.Description; }
		}

		/// <summary>
		/// Describes if user is driver
		/// </summary>
		[EditorDescription("True if user is a driver")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public virtual bool isDriver
		{
			get
			{
				return _user.IsDriver;
			}
		}

		/// <summary>
		/// User tags
		/// </summary>
		[EditorDescription("Array of Tags applied to the user.", "Array of Tags applied to the user.\r\n", typeof(TagExposable))]
		public virtual JsArray getTags()
		{
			int index = 0;
			// Returns an empty array, not null, when the user has no tags.
			JsArray arrTag = m_global.ArrayClass.New();

			Privitix.Directory.UserTagStore reader = Privitix.Directory.UserTagStore.GetInstance();
			System.Collections.Generic.IEnumerable<UserTag> iet = reader.GetByUser(_user.Id, _iApplicationID);

			foreach (Privitix.Directory.UserTag tag in iet)
				arrTag.put(index++, m_global.WrapClr(new TagExposable(tag, m_global)));

			return arrTag;
		}

		#region custom fields

		/// <summary>
		/// Returns the custom field value for a specific label
		/// </summary>
		/// <param name="strLabel">Label of the custom field</param>
		/// <remarks>
		/// Only available in live mode.
		/// You need to add the same label on the Online account the custom fields for users.
		/// </remarks>
		/// <returns>The custom field value, null if not found</returns>
		[HiddenFromEditor("_EditCustomField")]
		[EditorDescription("Returns the value of the custom field by label, if a field with the specified label exists.")]
		public virtual string getCustomFieldValue(string strLabel)
		{
			// Retrieve the application id of the current user
			int iApplicationID = 0;
			Session gpsSession;
			// With no current session the application id stays 0 and the lookup runs with 0.
			if (Session.TryGetCurrentSession(out gpsSession))
				iApplicationID = gpsSession.ApplicationID;

			// Retrieve the value from cache
			return CustomFieldValueCache.GetCache().GetCustomFieldValue(iApplicationID, _user.Id, UserCustomFieldNamespace, strLabel);
		}

		#endregion

		/// <summary>
		/// Returns the user properties serialized in JSON.
		/// </summary>
		[HiddenFromEditor]
		public override string toJSON()
		{
			return base.toJSON();
		}

		#endregion

		#region expected fuel consumption
		/// <summary>
		/// FuelConsumption vehicle property
		/// </summary>
		[EditorDescription("Expected Fuel Consumption (L/m)")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public virtual double expFuelConsumption
		{
			get
			{
				// Outside the service process, or when the attribute is missing, null or not a
				// double, the result is 0.
				if (GateApplication.IsService)
				{
					WelmeRel.Online.Directory.Net.UserDataStore store = WelmeRel.Online.Directory.Net.UserDataStore.GetInstance();
					WelmeRel.Online.Directory.Net.UserDataBag dataBag = store.GetByID(_user.Id);
					// Attributes are read only when the bag holds dynamic data.
					if (dataBag.ContainsDynamicData)
					{
						AttributeBase attrVal;
						if (dataBag.Attributes.TryGetValue("ExpectedFuelConsumption", out attrVal))
						{
							if (attrVal != null)
							{
								if (attrVal.ValueToObject is double)
									return (double)attrVal.ValueToObject;
							}
						}
					}
				}
				return 0;
			}
		}
		#endregion

		#region Protected members
		/// <summary>
		/// Namespace for user custom fields
		/// </summary>
		protected const string UserCustomFieldNamespace = "user";
		#endregion
	}
}

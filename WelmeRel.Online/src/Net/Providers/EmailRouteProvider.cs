/*
 * Defines an abstract email route provider whose route settings live in a separate configuration
 * table: execution order, SMTP server details, application tag IDs and address patterns. The
 * provider's properties forward to an EmailRouteProviderDAOSQL. Its getters read the loaded
 * configuration rows, while its setters stage values in memory until Update reconciles them with
 * the rows and saves. IsMatchingItem decides whether a message belongs on this route, and
 * SendEmail delivers through MailSender using the route's SMTP settings. ToProviderBag copies the
 * state into the serializable EmailRouteProviderBag. Upgrade numbers existing routes once, when
 * upgrading from a version before 4.0.0.2440.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Message;
using Privitix.Message.DAO;
using Privitix.Reflection;
using Privitix.Mail;

namespace WelmeRel.Online.Net.Providers
{
	public abstract class EmailRouteProvider : WelmeRel.Online.Net.Email.EmailMessageProvider
	{
		private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Default constructor.
		/// </summary>
		protected EmailRouteProvider() : base()
		{
			// Every instance gets its own route DAO, so ConfigurationDAO's cast below relies on
			// this call.
			SetDaoObject(new EmailRouteProviderDAOSQL());
		}

		/// <summary>
		/// Gets / sets a value indicating whether this object is marked as deleted.
		/// </summary>
		public bool Deleted
		{
			// Backed by the "deleted" column of the message_provider row, not by the route
			// configuration table.
			get { return ConfigurationDAO.Deleted; }
			set { ConfigurationDAO.Deleted = value; }
		}

		/// <summary>
		/// Reads 0 when no ExecutionOrder row is loaded; Upgrade assigns 1, 2, 3, … to existing
		/// routes.
		/// </summary>
		public int ExecutionOrder
		{
			get { return ConfigurationDAO.ExecutionOrder; }
			set { ConfigurationDAO.ExecutionOrder = value; }
		}

		public string SmtpSender
		{
			get { return ConfigurationDAO.SmtpSender; }
			set { ConfigurationDAO.SmtpSender = value; }
		}

		public string SmtpHostname
		{
			get { return ConfigurationDAO.SmtpHostname; }
			set { ConfigurationDAO.SmtpHostname = value; }
		}

		public string SmtpUsername
		{
			get { return ConfigurationDAO.SmtpUsername; }
			set { ConfigurationDAO.SmtpUsername = value; }
		}

		public string SmtpPassword
		{
			get { return ConfigurationDAO.SmtpPassword; }
			set { ConfigurationDAO.SmtpPassword = value; }
		}

		public int? SmtpPortNumber
		{
			get { return ConfigurationDAO.SmtpPortNumber; }
			set { ConfigurationDAO.SmtpPortNumber = value; }
		}

		public bool? SmtpSslEnabled
		{
			get { return ConfigurationDAO.SmtpSslEnabled; }
			set { ConfigurationDAO.SmtpSslEnabled = value; }
		}

		/// <summary>
		/// Returns the DAO's live list, so adding to or removing from it changes what Update later
		/// saves.
		/// </summary>
		public List<int> ApplicationTags
		{
			get { return ConfigurationDAO.ApplicationTags; }
		}

		/// <summary>
		/// Replaces the whole tag set (null gives an empty set); rows are only written on the next
		/// Update.
		/// </summary>
		public void SetApplicationTags(int[] arrAppTagIDs)
		{
			ConfigurationDAO.SetApplicationTags(arrAppTagIDs);
		}

		public List<string> EmailAddressPatterns
		{
			get { return ConfigurationDAO.EmailAddressPatterns; }
		}

		public void SetEmailAddressPatterns(string[] arrEmailAddressPatterns)
		{
			ConfigurationDAO.SetEmailAddressPatterns(arrEmailAddressPatterns);
		}

		/// <summary>
		/// Typed view of the DAO set in the constructor; all route settings go through it.
		/// </summary>
		protected EmailRouteProviderDAOSQL ConfigurationDAO
		{
			get { return (EmailRouteProviderDAOSQL)DAO; }
		}

		public EmailRouteProviderBag ToProviderBag()
		{
			// ToArray copies the tag and pattern lists, so the bag does not share the DAO's lists.
			return new EmailRouteProviderBag(
				new ProviderBag(ID, BOType, Name, Enabled, TypeID, Created, Url, Username, Password, CallInterval, CustomLong, CustomString, CallTimeout, RouteLabel, DefaultProvider, IsStarted),
				ExecutionOrder, ApplicationTags.ToArray(), EmailAddressPatterns.ToArray(), SmtpSender, SmtpHostname, SmtpPortNumber, SmtpUsername, SmtpPassword, SmtpSslEnabled, VirtualASCXFilePath
			);
		}

		public virtual bool IsMatchingItem(ProviderMessage msg)
		{
			bool bIsMatchingApplicationTag = false;
			if (ApplicationTags.Count > 0)
			{
				// With no user on the message, the owner of the device registered under the
				// sender's address is looked up and written back into the message; an unknown
				// device leaves it unresolved, so the tag filter fails.
				if (msg.ClientUserID <= 0)
				{
					WelmeRel.Online.Directory.Device dev = new WelmeRel.Online.Directory.Device();
					try
					{
						dev.LoadByEmail(msg.ClientAddress);
						msg.ClientUserID = dev.DeviceOwnerID;
					}
					catch (DeviceNotFoundException)
					{
						// Ignored.
					}
				}

				if (msg.ClientUserID > 0)
				{

					ApplicationReader appReader = new ApplicationReader();
					// Collects the IDs of every application of the user and checks whether any tag
					// on them is one of this route's tags; a user without applications never
					// matches a non-empty tag filter.
					List<ApplicationBag> lstApps = new List<ApplicationBag>(appReader.GetApplicationsByUser(msg.ClientUserID));
					if (lstApps.Count > 0)
					{
						int[] arrAppIDs = lstApps.ConvertAll<int>(new Converter<ApplicationBag, int>(
							delegate(ApplicationBag a) { return a.ID; })).ToArray();
						ApplicationTagManager appTagManager = new ApplicationTagManager();
						foreach (ApplicationTag appTag in appTagManager.GetByTaggedApplicationIDs(arrAppIDs))
						{
							if (ApplicationTags.Contains(appTag.ID))
							{
								bIsMatchingApplicationTag = true;
								break;
							}
						}
					}
				}
			}
			else
			{
				bIsMatchingApplicationTag = true; // No filter, so we say yes to the destination.
			}

			bool bIsMatchingEmailAddress = false;
			if (bIsMatchingApplicationTag)
			{
				if (EmailAddressPatterns.Count > 0)
				{
					foreach (string pattern in EmailAddressPatterns)
					{
						// Patterns are plain substrings compared case-insensitively, not wildcards
						// or regular expressions.
						if (msg.ClientAddress.IndexOf(pattern, StringComparison.InvariantCultureIgnoreCase) >= 0)
						{
							bIsMatchingEmailAddress = true;
							break;
						}
					}
				}
				else
				{
					bIsMatchingEmailAddress = true; // No filter, so we say yes to the destination.
				}
			}

			return bIsMatchingApplicationTag && bIsMatchingEmailAddress;
		}

		public void RemoveItemsInQueue()
		{
			DAO.RemoveItemsInQueue();
		}

		/// <summary>
		/// Falls back to SmtpSender when the message has no sender, and to port 25 and no SSL when
		/// those settings have no row.
		/// </summary>
		public override void SendEmail(WelmeRel.Online.Net.Email.EmailMessage message)
		{
			string fromAddress = string.IsNullOrEmpty(message.From) ? SmtpSender : message.From;
			int smtpPort = SmtpPortNumber ?? 25;
			bool smtpSsl = SmtpSslEnabled ?? false;

			MailSender.SendMail(fromAddress, message.To,
				message.Subject, message.Message, 
				this.SmtpUsername, this.SmtpPassword, 
				this.SmtpHostname, smtpPort, smtpSsl, 
				message.IsBodyHtml,message.Attachment);
		}

		/// <summary>
		/// Routes stored by versions older than this have their execution order assigned in
		/// Upgrade.
		/// </summary>
		protected static readonly Version MigrationVersionNumber = new Version("4.0.0.2440");

		public override void Upgrade(Privitix.Reflection.LoadableType typeInfo)
		{
			base.Upgrade(typeInfo);

			// Runs only once per upgrade across this version boundary; later upgrades skip the
			// renumbering.
			if (new Version(typeInfo.OldVersion) < MigrationVersionNumber)
			{
				var readerBag = new ProviderBagReader();
				List<ProviderBag> lstRouteProviders = new List<ProviderBag>(readerBag.GetByType(this.GetType()));
				if (lstRouteProviders.Count > 0)
				{
					// Enabled routes come first, and ties are broken by ascending ID.
					lstRouteProviders.Sort(delegate(ProviderBag a, ProviderBag b)
					{
						if (a.Enabled && !b.Enabled)
							return -1;
						if (!a.Enabled && b.Enabled)
							return 1;
						
						return a.ID.CompareTo(b.ID);
					});

					int iHighestExecutionOrder = 1;
					// The enabled default route is taken out first so it gets order 1. Example:
					// IDs 5 (disabled), 3 (enabled) and 7 (enabled, default) sort to 3, 7, 5; then
					// 7 gets 1, 3 gets 2 and 5 gets 3.
					ProviderBag routeNoLoginLink = lstRouteProviders.Find(delegate(ProviderBag p) { return p.Enabled && p.DefaultProvider; });
					if (routeNoLoginLink != null)
					{
						// Each route is loaded as its own provider object and saved separately
						// through its own DAO.
						EmailRouteProvider r = LoadProviderByID(routeNoLoginLink.ID);
						r.ExecutionOrder = iHighestExecutionOrder++;
						r.Update();

						lstRouteProviders.Remove(routeNoLoginLink);
					}

					foreach (ProviderBag bag in lstRouteProviders)
					{
						EmailRouteProvider r = LoadProviderByID(bag.ID);
						r.ExecutionOrder = iHighestExecutionOrder++;
						r.Update();
					}
				}
			}
		}

		/// <summary>
		/// Resolves the stored loadable type for the ID and instantiates it through TypeManager;
		/// returns null when no type is stored for that ID.
		/// </summary>
		protected EmailRouteProvider LoadProviderByID(int iID)
		{
			ProviderReader providerReader = new ProviderReader();
			System.Nullable<LoadableType> loadableType = providerReader.GetLoadableType(iID);
			if (loadableType != null)
				return (EmailRouteProvider)Privitix.Reflection.TypeManager.Load(loadableType.Value);
			return null;
		}

		/// <summary>
		/// Supplied by each concrete route type and copied into the bag by ToProviderBag.
		/// </summary>
		public abstract string VirtualASCXFilePath { get; }
	}

	/// <summary>
	/// Read-only, serializable snapshot of a route provider, holding the ProviderBag fields plus
	/// the route settings.
	/// </summary>
	[Serializable]
	public class EmailRouteProviderBag : ProviderBag
	{
		private int m_iExecutionOrder;
		private int[] m_arrApplicationTags = null;
		private string[] m_arrEmailAddressPatterns = null;
		private string m_strSmtpSender = null;
		private string m_strSmtpHostname = null;
		private int? m_iSmtpPortNumber = null;
		private string m_strSmtpUsername = null;
		private string m_strSmtpPassword = null;
		private string m_strVirtualASCXFilePath = null;
		private bool? m_bSmtpSslEnabled = null;

		/// <summary>
		/// Empty bag: enabled, with zero IDs, null strings and DateTime.MinValue as the creation
		/// time.
		/// </summary>
		public EmailRouteProviderBag()
			: base(0, null, null, true, 0, DateTime.MinValue, null, null, null, 0, 0, null, 0, null, false, false)
		{
		}

		/// <summary>
		/// Copies every field of pBag; this overload leaves VirtualASCXFilePath null.
		/// </summary>
		public EmailRouteProviderBag(ProviderBag pBag, int iExecutionOrder, int[] arrApplicationTagIDs, string[] arrEmailAddressPatterns, string strSmtpSender, string strSmtpHostname, int? iSmtpPortNumber, string strSmtpUsername, string strSmtpPassword, bool? bSmtpSslEnabled)
			: base(pBag.ID, pBag.BoType, pBag.Name, pBag.Enabled, pBag.TypeID, pBag.Created, pBag.Url, pBag.Username, pBag.Password, pBag.CallInterval, pBag.CustomLong, pBag.CustomString, pBag.Timeout, pBag.RouteLabel, pBag.DefaultProvider, pBag.IsStarted)
		{
			m_iExecutionOrder = iExecutionOrder;
			m_arrApplicationTags = arrApplicationTagIDs;
			m_arrEmailAddressPatterns = arrEmailAddressPatterns;
			m_strSmtpSender = strSmtpSender;
			m_strSmtpHostname = strSmtpHostname;
			m_iSmtpPortNumber = iSmtpPortNumber;
			m_strSmtpUsername = strSmtpUsername;
			m_strSmtpPassword = strSmtpPassword;
			m_bSmtpSslEnabled = bSmtpSslEnabled;
		}

		public EmailRouteProviderBag(ProviderBag pBag, int iExecutionOrder, int[] arrApplicationTagIDs, string[] arrEmailAddressPatterns, string strSmtpSender, string strSmtpHostname, int? iSmtpPortNumber, string strSmtpUsername, string strSmtpPassword, bool? bSmtpSslEnabled, string strVirtualASCXFilePath)
			: this(pBag, iExecutionOrder, arrApplicationTagIDs, arrEmailAddressPatterns, strSmtpSender, strSmtpHostname, iSmtpPortNumber, strSmtpUsername, strSmtpPassword, bSmtpSslEnabled)
		{
			m_strVirtualASCXFilePath = strVirtualASCXFilePath;
		}

		public int ExecutionOrder
		{
			get { return m_iExecutionOrder; }
		}

		public string SmtpSender
		{
			get { return m_strSmtpSender; }
		}

		public string SmtpHostname
		{
			get { return m_strSmtpHostname; }
		}

		public string SmtpUsername
		{
			get { return m_strSmtpUsername; }
		}

		public string SmtpPassword
		{
			get { return m_strSmtpPassword; }
		}

		public int? SmtpPortNumber
		{
			get { return m_iSmtpPortNumber; }
		}

		public bool? SmtpSslEnabled
		{
			get { return m_bSmtpSslEnabled; }
		}

		public int[] ApplicationTags
		{
			get { return m_arrApplicationTags; }
		}

		public string[] EmailAddressPatterns
		{
			get { return m_arrEmailAddressPatterns; }
		}

		public override string VirtualASCXFilePath
		{
			get { return m_strVirtualASCXFilePath; }
		}
	}
	/// <summary>
	/// Loads and saves a route's settings as typed rows (msg_prov_id, conf_type, conf_value)
	/// alongside the base message_provider row.
	/// </summary>
	public class EmailRouteProviderDAOSQL : Privitix.Message.DAO.ProviderDAOSQL
	{
		private const string CONFIGURATION_TABLE = "message_provider_email_route";

		/// <summary>
		/// Null means "rebuild from the rows on next read"; InvalidateConfigurationList resets it.
		/// </summary>
		private List<int> m_lstApplicationTags = null;
		private List<string> m_lstEmailAddressPatterns = null;
		/// <summary>
		/// Holds staged scalar settings keyed by type. It starts empty, and it is rebuilt from the
		/// rows only after InvalidateConfigurationList sets it to null, which OnLoaded and Update
		/// do.
		/// </summary>
		private Dictionary<EmailRouteSettingType, object> m_dicConfigValues = new Dictionary<EmailRouteSettingType, object>();

		public EmailRouteProviderDAOSQL()
			: base()
		{
			AddTable(CONFIGURATION_TABLE);
			// Negative auto-increment gives rows added in memory temporary keys -1, -2, … until
			// they are saved.
			System.Data.DataColumn keyColumn = DataSet.Tables[CONFIGURATION_TABLE].Columns["msg_prov_email_route_id"];
			keyColumn.AutoIncrement = true;
			keyColumn.AutoIncrementSeed = -1;
			keyColumn.AutoIncrementStep = -1;
		}

		/// <summary>
		/// Gets / sets a value indicating whether this object is marked as deleted.
		/// </summary>
		public bool Deleted
		{
			get { return GetBool("message_provider", "deleted"); }
			set { SetBool("message_provider", "deleted", value); }
		}

		public int ExecutionOrder
		{
			get
			{
				// Null means no ExecutionOrder row exists, which reads as 0.
				object o = GetConfigurationValue<int>(EmailRouteSettingType.ExecutionOrder);
				if (o != null)
					return (int)o;
				else
					return 0;
			}
			set { SetConfigurationValue<int>(EmailRouteSettingType.ExecutionOrder, value); }
		}

		public string SmtpSender
		{
			get { return (string)GetConfigurationValue<string>(EmailRouteSettingType.SmtpSender); }
			set { SetConfigurationValue<string>(EmailRouteSettingType.SmtpSender, value); }
		}

		public string SmtpHostname
		{
			get { return (string)GetConfigurationValue<string>(EmailRouteSettingType.SmtpHostname); }
			set { SetConfigurationValue<string>(EmailRouteSettingType.SmtpHostname, value); }
		}

		public string SmtpUsername
		{
			get { return (string)GetConfigurationValue<string>(EmailRouteSettingType.SmtpUsername); }
			set { SetConfigurationValue<string>(EmailRouteSettingType.SmtpUsername, value); }
		}

		public string SmtpPassword
		{
			get { return (string)GetConfigurationValue<string>(EmailRouteSettingType.SmtpPassword); }
			set { SetConfigurationValue<string>(EmailRouteSettingType.SmtpPassword, value); }
		}

		public int? SmtpPortNumber
		{
			// The boxed int from the row unboxes into int?, so a missing row reads as null rather
			// than 0.
			get { return (int?)GetConfigurationValue<int>(EmailRouteSettingType.SmtpPortNumber); }
			set { SetConfigurationValue<int>(EmailRouteSettingType.SmtpPortNumber, value); }
		}

		public bool? SmtpSslEnabled
		{
			get { return (bool?)GetConfigurationValue<bool>(EmailRouteSettingType.SmtpSslEnabled); }
			set { SetConfigurationValue<bool>(EmailRouteSettingType.SmtpSslEnabled, value); }
		}

		public List<int> ApplicationTags
		{
			get
			{
				// Built on first read from the live ApplicationTag rows, then served from cache
				// until replaced or invalidated.
				if (m_lstApplicationTags == null)
				{
					m_lstApplicationTags = new List<int>();
					foreach (System.Data.DataRow dr in DataSet.Tables[CONFIGURATION_TABLE].Rows)
					{
						// Rows marked deleted by Update's first pass must be skipped, since
						// reading their values would fail.
						if (dr.RowState != System.Data.DataRowState.Deleted)
						{
							if (IsConfigurationRowType(dr, EmailRouteSettingType.ApplicationTag))
							{
								m_lstApplicationTags.Add(GetInteger("conf_value", dr));
							}
						}
					}
				}
				return m_lstApplicationTags;
			}
		}

		public void SetApplicationTags(int[] arrAppTagIDs)
		{
			m_lstApplicationTags = new List<int>();
			// Null clears all tags, and Update then deletes every tag row.
			if (arrAppTagIDs != null)
			{
				m_lstApplicationTags.AddRange(arrAppTagIDs);
			}
		}

		public List<string> EmailAddressPatterns
		{
			get
			{
				// Same lazy cache as ApplicationTags, built from the EmailAddressPattern rows.
				if (m_lstEmailAddressPatterns == null)
				{
					m_lstEmailAddressPatterns = new List<string>();
					foreach (System.Data.DataRow dr in DataSet.Tables[CONFIGURATION_TABLE].Rows)
					{
						if (dr.RowState != System.Data.DataRowState.Deleted)
						{
							if (IsConfigurationRowType(dr, EmailRouteSettingType.EmailAddressPattern))
							{
								m_lstEmailAddressPatterns.Add(GetString("conf_value", dr));
							}
						}
					}
				}
				return m_lstEmailAddressPatterns;
			}
		}

		public void SetEmailAddressPatterns(string[] arrEmailAddressPatterns)
		{
			m_lstEmailAddressPatterns = new List<string>();
			if (arrEmailAddressPatterns != null)
			{
				m_lstEmailAddressPatterns.AddRange(arrEmailAddressPatterns);
			}
		}

		protected Dictionary<EmailRouteSettingType, object> ConfigValues
		{
			get
			{
				if (m_dicConfigValues == null)
				{
					m_dicConfigValues = new Dictionary<EmailRouteSettingType, object>();
					foreach (System.Data.DataRow dr in DataSet.Tables[CONFIGURATION_TABLE].Rows)
					{
						if (dr.RowState != System.Data.DataRowState.Deleted)
						{
							// Rows with no value are left out, so they count as absent when
							// Update's first pass checks ConfigValues.
							if (dr["conf_value"] != null && !Convert.IsDBNull(dr["conf_value"]))
							{
								EmailRouteSettingType type = (EmailRouteSettingType)GetInteger("conf_type", dr);
								// Tags and patterns can have many rows per type, so they are kept
								// in their own lists rather than in this one-value-per-type map.
								if (type != EmailRouteSettingType.ApplicationTag &&
								   type != EmailRouteSettingType.EmailAddressPattern)
								{
									m_dicConfigValues.Add(type, dr["conf_value"]);
								}
							}
						}
					}
				}
				return m_dicConfigValues;
			}
		}

		protected override void OnLoaded(string strTableName)
		{
			base.OnLoaded(strTableName);

			// Once the provider row has loaded, its ID is known, so the caches are cleared and the
			// configuration rows for that ID are pulled into the same DataSet.
			if (strTableName == "message_provider")
			{
				InvalidateConfigurationList();
				Fill("SELECT * FROM message_provider_email_route WHERE msg_prov_id = " + ID, CONFIGURATION_TABLE);
			}
		}

		protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
		{
			base.OnRowInserted(e);

			// A new provider gets its real ID only when its row is inserted; all configuration
			// rows are then pointed at that ID before they are saved.
			if (e.Row.Table.TableName == "message_provider")
			{
				foreach (System.Data.DataRow dr in DataSet.Tables[CONFIGURATION_TABLE].Rows)
				{
					SetInteger(dr, "msg_prov_id", ID);
				}
			}

		}

		/// <summary>
		/// Reconciles the configuration rows with the cached lists and staged values in three
		/// passes: delete stale rows, add missing tag and pattern rows, then write scalar settings.
		/// After that it saves through the base class and clears the caches.
		/// </summary>
		public override void Update()
		{
			// A deleted provider skips reconciliation, and only the base save runs.
			if (BaseDataRow.RowState != System.Data.DataRowState.Deleted)
			{
				foreach (System.Data.DataRow dr in DataSet.Tables[CONFIGURATION_TABLE].Rows)
				{
					// First pass: a tag or pattern row is deleted when its value is no longer in
					// the list, and a scalar row when its type has no staged value or is staged as
					// null.
					EmailRouteSettingType cType = (EmailRouteSettingType)GetInteger("conf_type", dr);
					switch (cType)
					{
						case EmailRouteSettingType.ApplicationTag:
							if (!ApplicationTags.Contains(GetInteger("conf_value", dr)))
								dr.Delete();
							break;
						case EmailRouteSettingType.EmailAddressPattern:
							if (!EmailAddressPatterns.Contains(GetString("conf_value", dr)))
								dr.Delete();
							break;
						default:
							if (!ConfigValues.ContainsKey(cType) || ConfigValues[cType] == null)
								dr.Delete();
							break;
					}
				}

				// Taken from the provider row so that new rows carry the current provider ID; for
				// a new provider, OnRowInserted replaces it.
				int iProviderID = GetInteger("msg_prov_id", BaseDataRow);

				foreach (int iApplicationTagID in ApplicationTags)
				{
					// Values are compared as text, so tag 12 matches a row whose conf_value is
					// "12".
					System.Data.DataRow dr = FindRow(CONFIGURATION_TABLE, delegate(System.Data.DataRow r)
					{ return GetInteger("conf_type", r) == (int)EmailRouteSettingType.ApplicationTag && GetString("conf_value", r) == iApplicationTagID.ToString(); });

					if (dr == null)
					{
						dr = DataSet.Tables[CONFIGURATION_TABLE].NewRow();
						SetInteger(dr, "msg_prov_id", iProviderID);
						SetInteger(dr, "conf_type", (int)EmailRouteSettingType.ApplicationTag);
						SetString(dr, "conf_value", iApplicationTagID.ToString());
						DataSet.Tables[CONFIGURATION_TABLE].Rows.Add(dr);
					}
				}

				foreach (string strEmailAddressPattern in EmailAddressPatterns)
				{
					System.Data.DataRow dr = FindRow(CONFIGURATION_TABLE, delegate(System.Data.DataRow r)
					{ return GetInteger("conf_type", r) == (int)EmailRouteSettingType.EmailAddressPattern && GetString("conf_value", r) == strEmailAddressPattern; });

					if (dr == null)
					{
						dr = DataSet.Tables[CONFIGURATION_TABLE].NewRow();
						SetInteger(dr, "msg_prov_id", iProviderID);
						SetInteger(dr, "conf_type", (int)EmailRouteSettingType.EmailAddressPattern);
						SetString(dr, "conf_value", strEmailAddressPattern);
						DataSet.Tables[CONFIGURATION_TABLE].Rows.Add(dr);
					}
				}

				// Third pass: each staged value overwrites the first live row of its type, or
				// fills a new row.
				foreach (KeyValuePair<EmailRouteSettingType, object> kvp in ConfigValues)
				{
					System.Data.DataRow dr = null;
					foreach (System.Data.DataRow drTemp in DataSet.Tables[CONFIGURATION_TABLE].Rows)
					{
						if (drTemp.RowState != System.Data.DataRowState.Deleted)
						{
							if (IsConfigurationRowType(drTemp, kvp.Key))
							{
								dr = drTemp;
								break;
							}
						}
					}
					if (dr == null)
						dr = DataSet.Tables[CONFIGURATION_TABLE].NewRow();

					// Only non-null, non-empty values are written; the first pass already removed
					// rows staged as null.
					if (kvp.Value != null && kvp.Value.ToString() != string.Empty)
					{
						SetInteger(dr, "conf_type", (int)kvp.Key);
						// The value's runtime type picks the column writer; bool, int and string
						// are the handled types.
						if ((kvp.Value.GetType()) == typeof(bool))
							SetBool(dr, "conf_value", (bool)kvp.Value);
						else if (kvp.Value.GetType() == typeof(int))
							SetInteger(dr, "conf_value", (int)kvp.Value);
						else if (kvp.Value.GetType() == typeof(string))
							SetString(dr, "conf_value", (string)kvp.Value);

						// A row still detached was created above, so it needs the provider ID and
						// must be added to the table.
						if (dr.RowState == System.Data.DataRowState.Detached)
						{
							SetInteger(dr, "msg_prov_id", ID);
							DataSet.Tables[CONFIGURATION_TABLE].Rows.Add(dr);
						}
					}
				}
			}
			base.Update();

			// Clears the caches so the next reads rebuild from the rows as saved.
			InvalidateConfigurationList();
		}

		protected bool IsConfigurationRowType(System.Data.DataRow dr, EmailRouteSettingType type)
		{
			return GetInteger("conf_type", dr) == (int)type;
		}

		/// <summary>
		/// Returns the value of the first live row of the type, read as T (bool, int or string), or
		/// null when there is no such row.
		/// </summary>
		protected object GetConfigurationValue<T>(EmailRouteSettingType type)
		{
			foreach (System.Data.DataRow dr in DataSet.Tables[CONFIGURATION_TABLE].Rows)
			{
				if (dr.RowState != System.Data.DataRowState.Deleted)
				{
					if (IsConfigurationRowType(dr, type))
					{
						if (typeof(T) == typeof(bool))
							return GetBool("conf_value", dr);
						else if (typeof(T) == typeof(int))
							return GetInteger("conf_value", dr);
						else if (typeof(T) == typeof(string))
							return GetString("conf_value", dr);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Only stages the value in ConfigValues; the getters keep reading the rows until Update
		/// writes it.
		/// </summary>
		protected void SetConfigurationValue<T>(EmailRouteSettingType type, object oValue)
		{
			if (ConfigValues.ContainsKey(type))
				ConfigValues[type] = oValue;
			else
				ConfigValues.Add(type, oValue);
		}

		/// <summary>
		/// Forces ApplicationTags, EmailAddressPatterns and ConfigValues to be rebuilt from the
		/// rows on their next read.
		/// </summary>
		protected void InvalidateConfigurationList()
		{
			m_lstApplicationTags = null;
			m_lstEmailAddressPatterns = null;
			m_dicConfigValues = null;
		}
	}
}

/*
 * A base notifier that writes a string user attribute when an event starts and ends, then passes
 * the new value on to live consumers. Its properties pass straight through to the
 * UserAttributeNotifierDAOSQL supplied by the DAO factory. SetUserAttribute is the central path:
 * it caches one attribute writer per user, saves only when the value changes, and stamps the
 * user's server time. It then either updates in-memory NMEA data or, once the transaction commits,
 * pushes the change through a publisher or a trusted client command. OnNew and OnUpdated apply
 * values to every user of the evaluator's tags or application, and Remove clears the attribute.
 */
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Templating;
using Privitix.Validation;
using WelmeRel.Online.Command;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Net;
using WelmeRel.Online.Event;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Http.Push;
using WelmeRel.Online.Net.Tcp;
using WelmeRel.Online.Notification.UserAttribute.DAO;
using NLog;
using System;
using System.Collections.Generic;

namespace WelmeRel.Online.Notification.UserAttribute
{
  public abstract class UserAttributeNotifier : Notifier, IEventExpressionEvaluatorObserver, IValidatable
  {
    private Logger m_nlog = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Validate runs the duplicate-header check only while this flag is true.
    /// </summary>
    private bool isHeaderModified = false;
    /// <summary>
    /// The user whose writer is currently cached in m_attrWriter.
    /// </summary>
    private int m_iLoadedUser = 0;
    private UserAttributeWriter m_attrWriter = null;
    /// <summary>
    /// The last value written for m_iLoadedUser; null means unknown, which forces the next write.
    /// </summary>
    private string m_strCurrentValue = null;

    public virtual string Header
    {
      get
      {
        return this.DAO.Header;
      }
      set
      {
        // Each assignment overwrites the flag, so assigning the current header again sets it back
        // to false.
        this.isHeaderModified = this.DAO.Header != value;
        this.DAO.Header = value;
      }
    }

    public virtual string Type
    {
      get
      {
        return this.DAO.Type;
      }
      set
      {
        this.DAO.Type = value;
      }
    }

    public virtual string Key
    {
      get
      {
        return this.DAO.Key;
      }
      set
      {
        this.DAO.Key = value;
      }
    }

    public virtual string StartValue
    {
      get
      {
        return this.DAO.StartValue;
      }
      set
      {
        this.DAO.StartValue = value;
      }
    }

    public virtual string EndValue
    {
      get
      {
        return this.DAO.EndValue;
      }
      set
      {
        this.DAO.EndValue = value;
      }
    }

    protected virtual UserAttributeNotifierDAOSQL DAO
    {
      get
      {
        return (UserAttributeNotifierDAOSQL) this.DaoBaseObject;
      }
    }

    public UserAttributeNotifier()
    {
      // The concrete DAO comes from the factory; the DAO property casts it to
      // UserAttributeNotifierDAOSQL.
      this.SetDaoObject((DAOBase) ((GateDAOFactory) GateDAOFactory.GetDAOFactory()).GetUserAttributeNotifierDAO());
    }

    public override void Notify(NotificationContext context)
    {
      // Writes StartValue as stored; the text subclass resolves templates first.
      this.SetUserAttribute(context.UserID, this.Key, this.StartValue, context);
    }

    public override void NotifyEnd(NotificationContext context)
    {
      this.SetUserAttribute(context.UserID, this.Key, this.EndValue, context);
    }

    protected virtual void SetUserAttribute(int iUserID, string strKey, string strValue, NotificationContext context)
    {
      // A new writer is loaded when the user changes; for the same user, the cached writer and
      // last value are reused.
      this._ensureContextObjects(iUserID, strKey);
      if (this.m_attrWriter == null)
        return;
      Attribute<string> attribute = new Attribute<string>(strKey, strValue);
      // Skips the database write when the value equals the last one written for this user, so two
      // Notify calls with "on" save once; the live propagation below still runs either way.
      if (this.m_strCurrentValue == null || this.m_strCurrentValue != strValue)
      {
        try
        {
          this.m_attrWriter.Add<string>(attribute);
          ((BOBase) this.m_attrWriter).Update();
        }
        catch (InvalidOperationException)
        {
          // On InvalidOperationException, the cached writer is replaced with a freshly loaded one
          // and the write is retried once; a second failure propagates to the caller.
          this.m_attrWriter = new UserAttributeWriter();
          this.m_attrWriter.LoadByIDAndName(iUserID, strKey);
          this.m_attrWriter.Add<string>(attribute);
          ((BOBase) this.m_attrWriter).Update();
        }
        // The GateUser already held by the rule context is preferred; otherwise the user is loaded
        // by ID. The timestamp is set only when the value changed.
        if (context != null && context.Evaluator != null && (context.Evaluator.RuleContext != null && context.Evaluator.RuleContext.GateUser != null))
        {
          context.Evaluator.RuleContext.GateUser.ServerUtcTimeStamp = DateTime.UtcNow;
          ((BOBase) context.Evaluator.RuleContext.GateUser).Update();
        }
        else
        {
          GateUser gateUser = new GateUser();
          ((BOItem) gateUser).LoadByID(iUserID);
          gateUser.ServerUtcTimeStamp = DateTime.UtcNow;
          ((BOBase) gateUser).Update();
        }
        this.m_strCurrentValue = strValue;
      }
      // There are three delivery paths: in-memory data when the NMEA connection holds it, the push
      // publisher when running as a service, and otherwise a trusted client command. The last two
      // wait for the transaction to finish and do nothing if it fails.
      if (NmeaConnection.UserDynamicData != null)
      {
        // Keyed by attribute name, replacing any earlier value under that name.
        NmeaConnection.UserDynamicData.Attributes[attribute.Name] = attribute;
      }
      else if (GateApplication.IsService)
      {
        TransactionDoneHelper.OnTransactionDone(new Privitix.DAO.Transaction.TransactionDoneHandler((trans, success) =>
        {
          if (!success)
            return;
          // The push bag carries the stored track point, speed and device activity together with
          // the new attribute.
          UserDataBag byId = UserDataStore.GetInstance().GetByID(iUserID);
          UserDynamicDataPushBag dynamicDataPushBag = new UserDynamicDataPushBag(iUserID);
          dynamicDataPushBag.TrackPoint = byId.TrackPoint;
          dynamicDataPushBag.CalculatedSpeed = byId.CalculatedSpeed;
          dynamicDataPushBag.DeviceActivity = byId.DeviceActivity;
          dynamicDataPushBag.Attributes[attribute.Name] = attribute;
          MessagePublisherRepository.GetPublisher<UserDynamicDataPushPublisher>().EnqueueMessage(dynamicDataPushBag);
        }));
      }
      else
      {
        TransactionDoneHelper.OnTransactionDone(new Privitix.DAO.Transaction.TransactionDoneHandler((trans, success) =>
        {
          if (!success)
            return;
          // The push command is sent as the system user.
          using (AuthenticationManager.SwitchUser((User) new SystemUser()))
            WelmeRelClientTrust.Execute((Privitix.Nmea.FRCMD) new PushUpdatedUserCmdBuilder(iUserID));
        }));
      }
    }

    private void _ensureContextObjects(int iUserID, string strKey)
    {
      // Only the user ID is compared; strKey is used only when a writer is loaded.
      if (this.m_iLoadedUser == iUserID && this.m_attrWriter != null)
        return;
      this.m_attrWriter = new UserAttributeWriter();
      this.m_attrWriter.LoadByIDAndName(iUserID, strKey);
      this.m_iLoadedUser = iUserID;
      // Resetting the cached value makes the first write for a newly loaded user always reach the
      // database.
      this.m_strCurrentValue = null;
    }

    public override bool Equals(object obj)
    {
      UserAttributeNotifier attributeNotifier = obj as UserAttributeNotifier;
      // Equality rests on the hash of key, start and end values, so notifiers that share those
      // three strings are equal.
      if (attributeNotifier != null)
        return attributeNotifier.GetHashCode().Equals(this.GetHashCode());
      return false;
    }

    public override int GetHashCode()
    {
      // For example, the key "fuel" with values "low" and "ok" hashes the string "fuel_low_ok".
      return (this.Key + "_" + this.StartValue + "_" + this.EndValue).GetHashCode();
    }

    public virtual void OnNew(EventExpressionEvaluator evaluator)
    {
      // When an event is created, every matched user gets the end value.
      foreach (int iUserID in this.GetUserIDs(evaluator))
        this.SetUserAttribute(iUserID, this.Key, this.EndValue, null);
    }

    public virtual void OnUpdated(EventExpressionEvaluator evaluator)
    {
      List<int> userIDs = this.GetUserIDs(evaluator);
      // Users with a pending event for this evaluator get the start value and are dropped from the
      // list; every remaining user gets the end value.
      foreach (GateEvent gateEvent in new GateEventReader().GetPendingEvents((IEnumerable<int>) userIDs, evaluator.ID, 0L, -1))
      {
        this.SetUserAttribute(gateEvent.UserId, this.Key, this.StartValue, null);
        userIDs.Remove(gateEvent.UserId);
      }
      foreach (int iUserID in userIDs)
        this.SetUserAttribute(iUserID, this.Key, this.EndValue, null);
    }

    public virtual void OnRemoved()
    {
    }

    public override void Remove()
    {
      // Clears the attribute for every user of the application, not only tagged users, before the
      // base removal runs.
      this.ClearAttributes(new List<GateUserBag>((IEnumerable<GateUserBag>) new GateUserReader().GetGateUserByApplication(this.ApplicationID)).ConvertAll<int>((Converter<GateUserBag, int>) (_user => _user.Id)));
      base.Remove();
    }

    protected virtual void ClearAttributes(List<int> lstUserIDs)
    {
      foreach (int iUserId in lstUserIDs)
      {
        UserAttributeWriter attributeWriter = new UserAttributeWriter();
        // Each user gets its own writer, and each removal is saved immediately.
        attributeWriter.LoadByIDAndName(iUserId, this.Key);
        attributeWriter.Remove(this.Key);
        ((BOBase) attributeWriter).Update();
      }
    }

    public override void Dispose()
    {
      // Disposes the cached writer, if any, before the base cleanup.
      if (this.m_attrWriter != null)
        ((BOBase) this.m_attrWriter).Dispose();
      base.Dispose();
    }

    protected List<int> GetUserIDs(EventExpressionEvaluator evaluator)
    {
      List<int> list = new List<int>();
      GateUserReader gateUserReader = new GateUserReader();
      // Tag IDs take priority; when the evaluator has no tags, every user of the notifier's
      // application is used.
      IEnumerable<GateUserBag> enumerable = evaluator.TagIDs.Count != 0 ? gateUserReader.GetUsersInTags((IEnumerable<int>) evaluator.TagIDs, 0, -1) : gateUserReader.GetGateUserByApplication(this.ApplicationID);
      foreach (GateUserBag gateUserBag in enumerable)
        list.Add(gateUserBag.Id);
      return list;
    }

    [CustomValidation("VALIDATE_USER_ATTRIBUTE_NOTIFIER")]
    public IEnumerable<ValidationError> Validate()
    {
      UserAttributeNotifierReader notifierReader = new UserAttributeNotifierReader();
      // The duplicate-header check runs only when the header was changed; the reader's comparison
      // ignores case and trailing spaces.
      if (this.isHeaderModified && notifierReader.HasColumnHeader(this.Header, this.ApplicationID))
        yield return new ValidationError("NOTIFIER_USER_ATTRIBUTE_COLUMN_ICON_HEADER_ERROR", Severity.Error);
    }

    public override void ExportObjectDataXML(TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
    {
      base.ExportObjectDataXML(writer, context);
      // These value names must match the ones read back in ImportObjectDataXML.
      writer.WriteValue("Header", this.Header);
      writer.WriteValue("Type", this.Type);
      writer.WriteValue("Key", this.Key);
      writer.WriteValue("StartValue", this.StartValue);
      writer.WriteValue("EndValue", this.EndValue);
    }

    public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
    {
      base.ImportObjectDataXML(node, context);
      // Header is assigned first, so a subclass that derives Key from it is then overwritten by
      // the imported Key; the assignment also sets the header-modified flag.
      this.Header = node.ReadValue<string>("Header");
      this.Type = node.ReadValue<string>("Type");
      this.Key = node.ReadValue<string>("Key");
      this.StartValue = node.ReadValue<string>("StartValue");
      this.EndValue = node.ReadValue<string>("EndValue");
    }
  }
}

/*
 * Persists a role with its privileges and per-object access restrictions, and keeps object-event
 * subscriptions and the shared RoleTagStore cache in step with them. Privilege and restriction
 * changes go to the role DAO at once. The subscriptions they need are only queued in two lists and
 * registered by Update, so Update must follow them. The cache is refreshed only after the
 * surrounding transaction succeeds. OnEvent strips restrictions from removed objects and adds them
 * to new objects of tracked types according to AutoAllowNewItems, while template export and import
 * write and rebuild the privilege list with its object references.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Privitix.Directory.Security.DAO;
using Privitix.Templating;
using Privitix.Templating.DAO;
using Privitix.Directory.DAO;
using Privitix.DAO;
using System.Diagnostics.CodeAnalysis;

namespace Privitix.Directory.Security
{
  public class RoleTagWriter : UserTagWriter, Privitix.ObjectEvent.ISubscriber, ITemplateFinalizer, ITemplate
  {
    /// <summary>
    /// Both loaders fill the role DAO in place, so this same writer then represents the loaded
    /// role; OnEvent and ImportObjectDataXML rely on this when they reload this object.
    /// </summary>
    public override void LoadByName(string strName, int iApplicationID)
    {
      RoleDAO.LoadByName(strName, iApplicationID);
    }
    public override void LoadByApplicationAndID(int iApplicationID, int iID)
    {
      RoleDAO.LoadByApplicationAndID(iApplicationID, iID);
    }
    /// <summary>
    /// Rejects a privilege without a database ID and ignores one the role already has. For an
    /// instance-level privilege whose reader names a business-object type that publishes
    /// application-aware events, that type is queued once in m_lstNewObjectLevelSubscriptions. The
    /// update-event subscription itself is made by the next Update, and it is what lets OnEvent see
    /// new objects of that type.
    /// </summary>
    public void AddPrivilege(Privilege priv)
    {
      if (!(priv.ID > 0))
      {
        throw new ArgumentException("Privilege must have a database ID");
      }

      if (!Contains(priv))
      {
        RoleDAO.Privileges.Add(priv);

        if (priv.SupportInstanceLevelAccess)
        {
          IBORepresentationReaderTypeProvider boTypeProvider = priv.GetBORepresentationReader() as IBORepresentationReaderTypeProvider;
          if (boTypeProvider != null && boTypeProvider.RepresentingBOType != null && typeof(Privitix.ObjectEvent.IApplicationAwarePublisher).IsAssignableFrom(boTypeProvider.RepresentingBOType))
          {
            if (!m_lstNewObjectLevelSubscriptions.Contains(boTypeProvider.RepresentingBOType))
            {
              m_lstNewObjectLevelSubscriptions.Add(boTypeProvider.RepresentingBOType);
            }
          }
        }
      }
    }
    /// <summary>
    /// Undoes AddPrivilege: the privilege leaves the role, its entries for the application's
    /// objects are cleared with the privilege-removing flag set, and the type-level update
    /// subscription is dropped right away rather than at the next Update. A privilege the role
    /// lacks is a no-op.
    /// </summary>
    public void RemovePrivilege(Privilege priv)
    {
      if (Contains(priv))
      {
        RoleDAO.Privileges.Remove(priv);

        if (priv.SupportInstanceLevelAccess)
        {
          RemoveAccessRestriction(priv);

          IBORepresentationReaderTypeProvider boTypeProvider = priv.GetBORepresentationReader() as IBORepresentationReaderTypeProvider;
          if (boTypeProvider != null && boTypeProvider.RepresentingBOType != null && typeof(Privitix.ObjectEvent.IApplicationAwarePublisher).IsAssignableFrom(boTypeProvider.RepresentingBOType))
          {
            Privitix.ObjectEvent.ObjectEventManager oem = new Privitix.ObjectEvent.ObjectEventManager();
            oem.Unsubscribe(0, this.GetType(), ID, boTypeProvider.RepresentingBOType, OBJECT_EVENT_OPERATION_UPDATE);
          }
        }
      }
    }
    public bool AutoAllowNewItems
    {
      get { return RoleDAO.AutoAllowNewItems; }
      set { RoleDAO.AutoAllowNewItems = value; }
    }
    public bool Contains(Privilege priv)
    {
      return RoleDAO.Privileges.Contains(priv);
    }
    public ReadOnlyCollection<Privilege> Privileges
    {
      get { return RoleDAO.Privileges.AsReadOnly(); }
    }
    public bool Hidden
    {
      get { return RoleDAO.Hidden; }
      set { RoleDAO.Hidden = value; }
    }
    public RoleTagKind Kind
    {
      get { return RoleDAO.Kind; }
      set { RoleDAO.Kind = value; }
    }

    protected override void SetDAO() { SetDaoObject(DirDAOFactory.GetDAOFactory().GetRoleTagWriterDAO()); }
    protected RoleTagWriterDAOSQL RoleDAO
    {
      get { return (RoleTagWriterDAOSQL)DaoBaseObject; }
    }


    /// <summary>
    /// Builds a RoleTag snapshot from the current DAO state, access restrictions included; this is
    /// the form stored in RoleTagStore and compared against during export.
    /// </summary>
    public override UserTag ToTag()
    {
      return new RoleTag(ID, Name, Description, AutoAllowNewItems, ApplicationID, Kind, Hidden, UserIDs, Privileges, RoleDAO.GetAccessRestrictions());
    }

    /// <summary>
    /// Sets the whether the specific object can be accessed by the role depending on the
    /// privilege kind
    /// </summary>
    /// <param name="p">The privilege</param>
    /// <param name="or">The instance</param>
    /// <param name="bEnabled"></param>
    public void SetObjectAccess(Privilege p, IBORepresentation or, bool bEnabled)
    {
      // An entry means "listed" for the privilege kind: for Allow it marks the object enabled, for
      // Deny disabled. So the entry is added when the wanted state matches the kind. For example,
      // Deny with bEnabled false gives false == false and adds a deny entry, while Deny with
      // bEnabled true removes it.
      bool bEnable = (p.Kind == PrivilegeKind.Allow);
      if (bEnable == bEnabled)
      {
        AddAccessRestriction(p, or);
      }
      else
      {
        RemoveAccessRestriction(p, or);
      }
    }
    public void AddAccessRestriction(Privilege p, IBORepresentation or, out bool bModified)
    {
      bModified = m_AddAccessRestriction(p, or);
    }
    public void AddAccessRestriction(Privilege p, IBORepresentation or)
    {
      m_AddAccessRestriction(p, or);
    }
    /// <summary>
    /// Preconditions: the privilege supports instance-level access, already belongs to the role,
    /// and the object's type is an IPublisher, since the role later subscribes to its remove event.
    /// Returns whether the DAO actually stored a new entry.
    /// </summary>
    private bool m_AddAccessRestriction(Privilege p, IBORepresentation or)
    {
      if (false == p.SupportInstanceLevelAccess)
      {
        throw new NotSupportedException("Privilege: " + p.ToString() + " does not support object access restrictions");
      }

      if (false == Privileges.Contains(p))
      {
        throw new NotSupportedException("Privilege: " + p.ToString() + " does not belong to the role");
      }

      if (!typeof(Privitix.ObjectEvent.IPublisher).IsAssignableFrom(or.RepresentingBOType))
      {
        throw new ArgumentException("IObjectRepresentation must implement IPublisher and signal \"Remove\"");
      }

      // Only a real change is queued for the remove-event subscription in Update and reported to
      // the object: a Deny entry disables it, an Allow entry enables it. A duplicate entry
      // triggers neither.
      bool bModified = RoleDAO.DenyAccessToObject(p, or);

      if (bModified)
      {
        this.m_lstNewObjectAssociations.Add(or);

        if (or is IEnabledChangedListener)
        {
          IEnabledChangedListener enabledListener = (IEnabledChangedListener)or;
          switch (p.Kind)
          {
            case PrivilegeKind.Deny:
              enabledListener.OnDisable(this);
              break;
            case PrivilegeKind.Allow:
              enabledListener.OnEnable(this);
              break;
          }

        }
      }
      return bModified;
    }
    public void RemoveAccessRestriction(Privilege p, IBORepresentation bor, out bool bModified)
    {
      bModified = m_RemoveAccessRestriction(p, bor, false);
    }
    public void RemoveAccessRestriction(Privilege p, IBORepresentation bor)
    {
      m_RemoveAccessRestriction(p, bor, false);
    }
    /// <summary>
    /// Mirror of m_AddAccessRestriction, without its preconditions. bPrivilegeRemoving is passed
    /// true by RemoveAccessRestriction(Privilege) and false by the other overloads, and it stops a
    /// Deny object from being re-enabled while its privilege goes away.
    /// </summary>
    public bool m_RemoveAccessRestriction(Privilege p, IBORepresentation bor, bool bPrivilegeRemoving)
    {
      bool modified = RoleDAO.RemoveAccessRestriction(p, bor);

      if (modified)
      {

        // The remove-event subscription is dropped at once, whereas the add path defers
        // subscribing to Update.
        if (typeof (Privitix.ObjectEvent.IPublisher).IsAssignableFrom(bor.RepresentingBOType))
        {
          Privitix.ObjectEvent.ObjectEventManager evntMngr = new Privitix.ObjectEvent.ObjectEventManager();
          evntMngr.Unsubscribe(bor.ID, bor.RepresentingBOType, this.ID, this.GetType(), OBJECT_EVENT_OPERATION_REMOVE);
        }

        if (bor is IEnabledChangedListener)
        {
          IEnabledChangedListener enabledListener = (IEnabledChangedListener)bor;
          // Removing a Deny entry re-enables the object unless the privilege itself is being
          // removed; removing an Allow entry disables it.
          switch (p.Kind)
          {
            case PrivilegeKind.Deny:
              if (!bPrivilegeRemoving) enabledListener.OnEnable(this);
              break;
            case PrivilegeKind.Allow:
              enabledListener.OnDisable(this);
              break;
          }
        }
      }
      else if (bor is IEnabledChangedListener && p.Kind == PrivilegeKind.Deny)
      {
        // With no entry removed, a Deny object is still told its state: enabled for a
        // single-object removal, disabled when the whole privilege is being removed. Allow objects
        // get no call on this path.
        if (!bPrivilegeRemoving)
        {
          ((IEnabledChangedListener)bor).OnEnable(this);
        }
        else
        {
          ((IEnabledChangedListener)bor).OnDisable(this);
        }
      }

      return modified;
    }
    /// <summary>
    /// Clears this privilege's entries for each representation the reader returns for the role's
    /// application, copied into a list before the loop, passing the privilege-removing flag.
    /// </summary>
    public void RemoveAccessRestriction(Privilege p)
    {
      if (p.SupportInstanceLevelAccess)
      {
        IBORepresentationReader reader = p.GetBORepresentationReader();
        if (reader != null)
        {
          List<IBORepresentation> lstReps = new List<IBORepresentation>(reader.GetByApplication(ApplicationID));
          foreach (IBORepresentation bor in lstReps)
          {
            m_RemoveAccessRestriction(p, bor, true);
          }
        }
      }
    }

    #region Extra security based Related methods

    public event EventHandler Updating;

    /// <summary>
    /// The error-acceptance flag read by OnError is set only for the duration of this Update; the
    /// finally block resets it even when Update throws.
    /// </summary>
    public void Update(bool bAcceptErrorsInSubscribers)
    {
      m_bAcceptSubscriberErrors = bAcceptErrorsInSubscribers;
      try
      {
        Update();
      }
      finally
      {
        m_bAcceptSubscriberErrors = false;
      }
    }
    public override void Update()
    {
      // Handler exceptions are swallowed, so a failing handler cannot stop the save.
      if (Updating != null)
      {
        //fire update event. Mainly used by LDAP plugin 
        //to update ldap entry when new user is added.
        try { Updating(this, EventArgs.Empty); }
        catch { }
      }

      // New roles named _Master, _Administrator or _Operator, compared case-insensitively, are
      // forced to auto-allow new items before their first save.
      if (IsNew && (string.Compare(this.Name, "_Master", 
        StringComparison.InvariantCultureIgnoreCase) == 0 ||
        string.Compare(this.Name, "_Administrator",
        StringComparison.InvariantCultureIgnoreCase) == 0 ||

        string.Compare(this.Name, "_Operator",
        StringComparison.InvariantCultureIgnoreCase) == 0)
        )
      {
        this.AutoAllowNewItems = true;
      }

      // Captured before base.Update so the cache callback knows whether this call started from a
      // new role.
      bool bIsNew = IsNew;

      base.Update();

      // Subscriptions are made after base.Update, so they use the role ID as it stands after the
      // save. Each associated object publishes its remove event to this role, and each queued type
      // publishes update events for this application; both drive OnEvent.
      Privitix.ObjectEvent.ObjectEventManager evntMngr = new Privitix.ObjectEvent.ObjectEventManager();
      foreach (IBORepresentation or in this.m_lstNewObjectAssociations)
      {
        if (typeof(Privitix.ObjectEvent.IPublisher).IsAssignableFrom(or.RepresentingBOType))
        {
          evntMngr.Subscribe(or.ID, or.RepresentingBOType, this.ID, this.GetType(), OBJECT_EVENT_OPERATION_REMOVE);
        }
      }

      foreach (Type type in m_lstNewObjectLevelSubscriptions)
      {
        evntMngr.Subscribe(0, type, this.ID, this.GetType(), OBJECT_EVENT_OPERATION_UPDATE, this.ApplicationID);
      }

      // Clearing both queues keeps a later Update from subscribing the same objects and types
      // again.
      m_lstNewObjectLevelSubscriptions.Clear();
      m_lstNewObjectAssociations.Clear();

      // The cache is touched only when the transaction succeeds. A removed role is taken out using
      // the snapshot made in Remove; otherwise a fresh tag is stored with the captured new-role
      // flag.
      TransactionDoneHelper.OnTransactionDone(delegate(Privitix.DAO.Transaction _transaction, bool _success)
      {
        if (_success)
        {
          if (this.IsRemoved)
            RoleTagStore.GetInstance().Remove(m_roleRemoved);
          else
            RoleTagStore.GetInstance().Put((RoleTag)ToTag(), bIsNew);
        }
      });
    }

    /// <summary>
    /// Same flag handling as Update(bool), around Remove.
    /// </summary>
    public virtual void Remove(bool bAcceptErrorsInSubscribers)
    {
      m_bAcceptSubscriberErrors = bAcceptErrorsInSubscribers;
      try
      {
        Remove();
      }
      finally
      {
        m_bAcceptSubscriberErrors = false;
      }
    }

    /// <summary>
    /// Drops every subscription this role holds, and keeps the tag as it was before removal for the
    /// cache callback registered in Update.
    /// </summary>
    public override void Remove()
    {
      Privitix.ObjectEvent.ObjectEventManager evntMngr = new Privitix.ObjectEvent.ObjectEventManager();
      evntMngr.UnsubscribeAll((Privitix.ObjectEvent.ISubscriber)this);

      m_roleRemoved = (RoleTag)ToTag();
      base.Remove();
    }

    /// <summary>
    /// Subscriber errors are rethrown unless Update(bool) or Remove(bool) asked to accept them.
    /// </summary>
    public override void OnError(Exception ex, string strOperation)
    {
      if (!m_bAcceptSubscriberErrors)
        throw ex;
    }

    /// <summary>
    /// iSubscriberID is the role ID given when subscribing, and this instance may be a fresh
    /// writer, so the role is loaded from that ID before any change.
    /// </summary>
    public virtual void OnEvent(int iSubscriberID, Privitix.ObjectEvent.IPublisher sender, string strOperation, object arg)
    {
      if (strOperation == OBJECT_EVENT_OPERATION_REMOVE)
      {
        // A removed object loses every restriction this role held on it; the role is saved only if
        // at least one entry was deleted.
        LoadByID(iSubscriberID);
        if (RoleDAO.RemoveAllAccessRestrictions(sender.ID, sender.GetType()) > 0)
        {
          Update();
        }
      }
      //remove from all roles that has permission to create new objects
      else if (strOperation == OBJECT_EVENT_OPERATION_UPDATE &&
        sender is Privitix.ObjectEvent.IApplicationAwarePublisher)
      {
        // Only new objects are handled, and objects being imported are skipped.
        BOItemUpdateDomainEvent eventArgs = Privitix.DomainEvent.DomainObjectEventBase.ParseObjectEventArg<BOItemUpdateDomainEvent>(arg);
        if (!eventArgs.IsNew)
          return;

        if (eventArgs.IsImporting)
          return;

        int siteID = ((Privitix.ObjectEvent.IApplicationAwarePublisher)sender).ApplicationID;

        // The cached tag for the publisher's application is preferred. On a miss the role is
        // loaded and converted, which also leaves this writer holding it.
        RoleTag role = Array.Find<RoleTag>(RoleTagStore.GetInstance().Get(siteID), delegate(RoleTag _role) { return _role.ID == iSubscriberID; });
        if (role == null)
        {
          LoadByID(iSubscriberID);
          role = (RoleTag)ToTag();
        }

        if (role != null)
        {
          bool bShouldUpdateRole = false;
          foreach (Privilege priv in role.Privileges)
          {
            bool bModified = false;

            if (priv.SupportInstanceLevelAccess &&
              (sender is IBORepresentation || sender is BOItem))
            {

              IBORepresentationReaderTypeProvider boTypeProvider = priv.GetBORepresentationReader() as IBORepresentationReaderTypeProvider;
              // The reader's type must equal the sender's exact runtime type; a subclass does not
              // match.
              if (boTypeProvider != null && boTypeProvider.RepresentingBOType.Equals(sender.GetType()))
              {

                // New objects follow AutoAllowNewItems. With it on, an Allow privilege gets an
                // entry and the object is enabled; with it off, a Deny privilege gets an entry and
                // the object is disabled. Allow with it off, or Deny with it on, adds nothing.
                if ((priv.Kind == PrivilegeKind.Allow && role.AutoAllowNewItems)
                  ||
                  (priv.Kind == PrivilegeKind.Deny && !role.AutoAllowNewItems))
                {
                  if (ID == 0)//do not use isnew as this is a new instance.
                    LoadByID(iSubscriberID);

                  IBORepresentation newObjectRestriction = null;
                  // A plain BOItem is wrapped so it can be stored as a representation.
                  if (sender is BOItem)
                  {
                    BORepresentationItem item = new BORepresentationItem((BOItem)sender);
                    newObjectRestriction = item;
                  }
                  else
                  {
                    newObjectRestriction = (IBORepresentation)sender;
                  }

                  AddAccessRestriction(priv, newObjectRestriction, out bModified);
                }
              }
            }

            if (bModified)
            {
              bShouldUpdateRole = true;
            }
          }

          // All privileges are processed first, then the role is saved once if any entry changed.
          if (bShouldUpdateRole)
          {
            Update();
          }
        }
      }
    }
    static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
    #endregion

    /// <summary>
    /// Representations gained since the last Update, awaiting their remove-event subscription.
    /// </summary>
    private List<IBORepresentation> m_lstNewObjectAssociations = new List<IBORepresentation>();
    /// <summary>
    /// Distinct business-object types awaiting a type-level update-event subscription in Update.
    /// </summary>
    private List<Type> m_lstNewObjectLevelSubscriptions = new List<Type>();
    /// <summary>
    /// Read by OnError; true only inside Update(bool) or Remove(bool) when the caller asks for it.
    /// </summary>
    private bool m_bAcceptSubscriberErrors = false;
    /// <summary>
    /// Tag snapshot taken by Remove for the cache removal after commit.
    /// </summary>
    private RoleTag m_roleRemoved = null;

    //-- Template
    protected override Guid TemplateGuid
    {
      get
      {
        Guid g = Guid.Empty;
        // Reserved role names get a fixed template GUID instead of the base one; matching here is
        // exact-case, and any other name falls back to base.TemplateGuid.
        switch (Name)
        {
          case "_Master":
	          g = new Guid("{F3F977F4-266B-46BD-A3F3-E1E4ABA1AB68}");
	          break;
          case "_Administrator":
	          g = new Guid("{B72D758E-05F7-4F75-94C9-62C55AE3F49B}");
	          break;
          case "_Operator":
	          g = new Guid("{1A87C0AE-BC80-4ED8-A0EB-469767145B85}");
	          break;
          case "_Unit":
	          g = new Guid("{123C8EC6-FDA0-4BCE-BA02-5CB9345F30EC}");
	          break;
          case "_Driver":
	          g = new Guid("{4682C5FF-3926-4FE7-813F-F6958EF358F5}");
	          break;
          case "_Contact":
	          g = new Guid("{0F6C8357-D38E-4729-A10B-033308498012}");
	          break;
          case "_Publish":
	          g = new Guid("{CA7E6399-2E56-47D3-A381-3923A37736FE}");
	          break;
          case "_Dispatch Worker":
      	    g = new Guid("{C25F023C-452F-4A86-8AA5-7C2261C31947}");
	          break;
          default:
	          g = base.TemplateGuid;
	          break;
        }
        return g;
      }
    }
    /// <summary>
    /// Writes Kind, Hidden, AutoAllowNewItems and each privilege by template GUID and name;
    /// instance-level privileges also list the template-capable objects this role has entries for.
    /// </summary>
    public override void ExportObjectDataXML(
      Privitix.Templating.TemplateXmlWriter writer, TemplateExportContext context)
    {
      base.ExportObjectDataXML(writer, context);
      RoleTag masterTag = null;

      // For any role other than _Master, the _Master role of the same application is loaded as the
      // baseline for filtering object entries.
      if (Name != "_Master")
      {
        RoleTagWriter masterRole = new RoleTagWriter();
        masterRole.LoadByName("_Master", this.ApplicationID);
        masterTag = (RoleTag)masterRole.ToTag();
      }

      writer.WriteValue("Kind", Kind);
      writer.WriteValue("Hidden", Hidden);
      writer.WriteValue("AutoAllowNewItems", AutoAllowNewItems);
      Guid g;

      writer.WriteStartElement("Privileges");
      foreach (Privilege p in Privileges)
      {
        writer.WriteStartElement("Privilege");

        g = context.GetGuid(p.ID, typeof(PrivilegeWriter).FullName);
        writer.WriteValue("PrivilegeRef", g);
        writer.WriteValue("Name", p.Name);

        if (p.SupportInstanceLevelAccess)
        {
          writer.WriteStartElement("PrivilegeObjs");
          RoleTag tag = (RoleTag)ToTag();

          IBORepresentationReader reader = p.GetBORepresentationReader();
          if (null != reader)
          {
            PrivilegeManager pMan = new PrivilegeManager();
            foreach (IBORepresentation orep in reader.GetByApplication(ApplicationID))
            {
              if (typeof(Privitix.Templating.ITemplate).IsAssignableFrom(
                orep.RepresentingBOType))
              {
                if (tag.ContainsAccessRestriction(p.Name, orep.ID))
                {
                  // skip items thats by Default allows/enables
                  if (null != masterTag)
                  {
                    // An entry is skipped when the master's entry state equals p.Kind == Deny: a
                    // Deny entry the master also has, or an Allow entry the master lacks. For
                    // example, an Allow privilege with no master entry gives false == false and is
                    // skipped.
                    if (masterTag.ContainsAccessRestriction(p.Name, orep.ID) == (p.Kind == PrivilegeKind.Deny))
                    {
                      continue;
                    }
                  }
                  
                  // The object's name goes into an attribute, which ImportObjectDataXML reads to
                  // name a missing object in its error.
                  g = context.GetGuid(orep.ID, orep.RepresentingBOType.FullName, true);
                  writer.WriteStartElement("ObjIDRef");
                  writer.WriteAttributeString("Name", orep.Name);
                  writer.WriteValue(g);
                  writer.WriteEndElement();
                }
              }
            }
          }
          writer.WriteEndElement();
        }

        writer.WriteEndElement();
      }
      writer.WriteEndElement();

    }
    public override void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
    {
      base.ImportObjectDataXML(node, context);
      string[] names = 
        {"_Driver","_Unit","_Master","_Operator","_Administrator","_Contact"};
      // Six built-in names reuse the role already present in the application; when none is found,
      // the base data is read again after the failed load. A role that still has no ID is saved
      // once before the remaining values are read.
      if (Array.IndexOf<string>(names, this.Name) > -1)
      {
        LoadByName(this.Name, this.ApplicationID);
        if (ID == 0)
        {
          base.ImportObjectDataXML(node, context);
        }
      }

      if (ID == 0)
      {
        Update();
      }

      
      Kind = node.ReadValue<RoleTagKind>("Kind");
      Hidden = node.ReadValue<bool>("Hidden");
      // AutoAllowNewItems defaults to false when the node lacks it.
      AutoAllowNewItems = node.ReadValue<bool>("AutoAllowNewItems", false);

      // workaround to allow usage of GoogleMaps plugin in old templates:
      // attach privilege "_UseMapPlugin" with the Google Maps plugin.
      IBORepresentation googleMapsPlugin = Privitix.Web.Script.Plugin.MapPluginReader.GetMapByName("Google Maps");
      // One privilege reference is replaced: when the map plugin looked up above exists, the role
      // gets _UseMapPlugin with an entry for that plugin instead.
      Guid googleMapsUsePrivilegeTml = new Guid("61262e75-eb68-412e-ba2f-5ae4e30fc396");
      Privitix.Directory.Security.PrivilegeManager priv = new
        Privitix.Directory.Security.PrivilegeManager();
      List<Privilege> privs = new List<Privilege>(priv.GetPrivileges());

      foreach (Privitix.Templating.TemplateXmlNode privNode in
        node.SelectNodes("ggs:Privileges/ggs:Privilege"))
      {
        Guid g = new Guid(privNode.ReadValue<string>("PrivilegeRef"));
        if (g == googleMapsUsePrivilegeTml && googleMapsPlugin != null)
        {
          Privilege priv2 = privs.Find(delegate(Privilege a) { return a.Name == "_UseMapPlugin"; });
          AddPrivilege(priv2);
          AddAccessRestriction(priv2, googleMapsPlugin);
        }
        else
        {
          PrivilegeWriter privWriter = null;
          // An unresolvable privilege reference aborts the import with the privilege's name,
          // except the replaced map reference when the plugin is missing, which is skipped.
          try
          {
            privWriter = (PrivilegeWriter)context.GetRef(g);
          }
          catch (NotFoundException e)
          {
            //forcee bypass for template version 2.12 and 2.12.01
            if (g != googleMapsUsePrivilegeTml)
            {
              string privilegeName = privNode.SelectSingleNode("ggs:Name").Node.InnerText;
              throw new TemplateImportException(privilegeName, TemplateImportErrorType.Privilege, e);
            }
          }
          if (null != privWriter)
          {
            // The privilege is found in the full list by the ID of the resolved writer.
            Privilege priv2 = privs.Find(delegate(Privilege a) { return a.ID == privWriter.ID; });
            AddPrivilege(priv2);
            // Object entries are read only for instance-level privileges the context does not
            // ignore; each reference must resolve, or the import fails naming both privilege and
            // object.
            if (priv2.SupportInstanceLevelAccess && !context.IgnorePrivilege(priv2))
            {
              foreach (Privitix.Templating.TemplateXmlNode n in
                privNode.SelectNodes("ggs:PrivilegeObjs/ggs:ObjIDRef"))
              {
                Privitix.DAO.BOItem itm = null;

                try
                {
                  itm = context.GetRef(new Guid(n.ReadValue<string>()), true);
                }
                catch (NotFoundException e)
                {
                  string objectName = string.Empty;
                  string privilegeName = privNode.SelectSingleNode("ggs:Name").Node.InnerText;
                  if (n.Node.Attributes["Name"] != null)
                  {
                    objectName = n.Node.Attributes["Name"].Value;
                  }
                  throw new TemplateImportException(privilegeName, objectName, e);
                }

                if (null != itm)
                {
                  BORepresentationItem bor = new BORepresentationItem(itm);
                  AddAccessRestriction(priv2, bor);
                }
              }
            }
          }
        }
      }

      //Every site has to have the _UsePlugin privilege, otherwise it will fail
      //to open new pages that require a BO Interface such as 
      //Visma Connect attach BO (conntect bo)
      Privilege usePluginPriv = privs.Find(delegate(Privilege p)
        {
          // The lookup ignores case, and the privilege is added only when the role lacks it.
          return p.Name.Equals("_UsePlugin", StringComparison.InvariantCultureIgnoreCase);
        });

      if (!Contains(usePluginPriv))
      {
        this.AddPrivilege(usePluginPriv);
      }
    }

    /// <summary>
    /// For master-kind roles, each listening object with a _UsePlugin entry is told it is enabled
    /// once the import has finished; roles of other kinds are left alone.
    /// </summary>
    public void FinalizeImport()
    {

      if (Kind == RoleTagKind.Master)
      {
        Privilege priv = Privitix.Collections.Enumerable.FindIf<Privilege>(
          this.Privileges, delegate(Privilege p) { return p.Name == "_UsePlugin"; });
        if (priv.ID > 0)
        {
          foreach (IBORepresentation rep in priv.GetBORepresentationReader().GetByApplication(ApplicationID))
          {
            if (rep is IEnabledChangedListener)
            {
              if (RoleDAO.ContainsObjectReference(priv, rep))
              {
                ((IEnabledChangedListener)rep).OnEnable(this);
              }
            }
          }
        }
      }
    }

    //---

    #region IBORepresentation wrapper class
    internal class BORepresentationItem : IBORepresentation, IEnabledChangedListener
    {
      /// <summary>
      /// Adapts a BOItem to IBORepresentation: ID and type come from the item, Name and Description
      /// are both the type's full name, and enable and disable calls are forwarded only when the
      /// item itself listens.
      /// </summary>
      BOItem m_item;
      public BORepresentationItem(BOItem item)
      {
        m_item = item;
      }
      #region IBORepresentation Members

      public int ID
      {
        get { return m_item.ID; }
      }

      public string Name
      {
        get { return this.RepresentingBOType.FullName; }
      }

      public string Description
      {
        get { return this.RepresentingBOType.FullName; }
      }

      public Type RepresentingBOType
      {
        get { return m_item.GetType(); }
      }

      #endregion

      public void OnEnable(RoleTagWriter rtw)
      {
        if (m_item is IEnabledChangedListener)
        {
          ((IEnabledChangedListener)m_item).OnEnable(rtw);
        }
      }

      public void OnDisable(RoleTagWriter rtw)
      {
        if (m_item is IEnabledChangedListener)
        {
          ((IEnabledChangedListener)m_item).OnDisable(rtw);
        }
      }
    }
    #endregion
  }
}

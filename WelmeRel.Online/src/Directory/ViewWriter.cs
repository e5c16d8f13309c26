/*
 * Edits and persists a stored view through the factory's view DAO, with each property passing
 * straight to it. It can export a view to template XML, turning tag IDs into GUIDs, and import one
 * back under a parent application. Remove snapshots the view as a View and raises removal events
 * before the base removal. Once the transaction succeeds, Update either removes that snapshot from
 * ViewStore or puts in a fresh one, and it raises an Update event carrying the GUID that Remove
 * created.
 */
using System;
using System.Collections.Generic;
    
using Privitix.DAO;
using Privitix.Logging;
using NLog;


using WelmeRel.Online.DAO;
using Privitix.ObjectEvent;
using Privitix.DomainEvent;
using Privitix.Templating;

namespace WelmeRel.Online.Directory
{
    public class ViewWriter : BOItem, Privitix.Templating.ITemplate, IApplicationAwarePublisher, IApplicationAwareBOItem
    {
	    private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        public ViewWriter()
        {
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetViewWriterDAO());
        }

        #region IDAOObject Members

        public string Name
        {
            get {
                return DAO.Name;
            }
            set{
                DAO.Name = value;
            }
        }

        public string Description
        {
            get{
                return DAO.Description;
            }
            set{
                DAO.Description = value;
            }
        }

        public int ApplicationID
        {
            get { return DAO.ApplicationID; }
            set { DAO.ApplicationID = value; }
        }

        public GateUserNetStatus StatusFilter
        {
            get { return DAO.StatusFilter; }
            set { DAO.StatusFilter = value; }
        }

        public bool MatchAllTags
        {
            get { return DAO.MatchAllTags; }
            set { DAO.MatchAllTags = value; }
        }

        public List<int> TagIDs
        {
            // Returns the DAO's own list, so import adds tag IDs to it in place.
            get { return DAO.TagIDs; }
        }

        public View ToView()
        {
            // A snapshot of the current property values, used for the in-memory ViewStore.
            return new View(ID, Name, Description, (int)StatusFilter, TagIDs, MatchAllTags, ApplicationID);
        }



        #endregion

        #region IDAOBaseClass Members

        protected WelmeRel.Online.Directory.DAO.ViewWriterDAOSQL DAO
        {
            get
            {
                return (WelmeRel.Online.Directory.DAO.ViewWriterDAOSQL)this.DaoBaseObject;
            }
        }


        #endregion

        #region IBOItemXML Members

        protected override int ParentObjectID
        {
            get {return ApplicationID;  }
        }

        protected override string ParentObjectType
        {
            get { return "WelmeRel.VehicleTracker.VehicleTrackerApplication"; }
        }

        public void ExportObjectDataXML(TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            writer.WriteValue("Name", Name);
            writer.WriteValue("Description", Description);
            writer.WriteValue("StatusFilter", StatusFilter);
            writer.WriteValue("MatchAllTags", MatchAllTags);
            writer.WriteStartElement("TagIDs");
            foreach (int TagID in TagIDs)
            {
                // Each tag ID is written as the GUID the export context maps it to under the
                // UserTagWriter type name, not as the raw ID.
                Guid TagIDGuid = context.GetGuid(TagID, typeof(Privitix.Directory.UserTagWriter).FullName);
                writer.WriteValue("TagIDRef", TagIDGuid);
            }
            writer.WriteEndElement();
        }


        public void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            // The parent application comes from the import context, mirroring ParentObjectID on
            // export.
            ApplicationID = context.ParentObjectID;
            Name = node.ReadValue<string>("Name");
            Description = node.ReadValue<string>("Description");
            StatusFilter = node.ReadValue<GateUserNetStatus>("StatusFilter");
            MatchAllTags = node.ReadValue<bool>("MatchAllTags");
            foreach (Privitix.Templating.TemplateXmlNode TagIDNode in node.SelectNodes("ggs:TagIDs/ggs:TagIDRef"))
            {
                BOItem Tag = context.GetRef(new Guid(TagIDNode.ReadValue<string>()), true);
                // References the context cannot resolve are skipped, so the imported view may list
                // fewer tags than the template.
                if (Tag != null)
                {
                    TagIDs.Add(Tag.ID);
                }
            }
        }

        #endregion

        #region IBORepresentation Members

        private View _viewRemoving;
        public override void Update()
        {
            // Removal state and newness are read before base.Update runs, and the callback uses
            // these captured values.
            var removing = IsRemoved || IsMarkedForRemoval;
            var isNew = IsNew;
            base.Update();
            // Runs after the transaction ends, and the store changes only on success. The removal
            // path relies on _viewRemoving having been set by Remove. ToView runs at completion,
            // so it reflects the property values at that time.
            TransactionDoneHelper.OnTransactionDone((_transaction, _success) =>
            {
                if (_success)
                    if (removing)
                        ViewStore.GetSingleton().Remove(_viewRemoving);
                    else
                        ViewStore.GetSingleton().Put(this.ToView(), isNew);
            });

            // While importing, no Update event is raised and m_guid is left as it is.
            if (!Importing)
            {
           
                ObjectEventManager mgr = new ObjectEventManager();
                mgr.Signal(this, "Update", new object[] { m_guid, isNew });
                // Cleared after being sent so a later update does not reuse the removal GUID.
                m_guid = Guid.Empty;
            }
        }

        /// <summary>
        /// Set by Remove and sent with the Removing event, then sent again with the next Update
        /// event, linking the two.
        /// </summary>
        Guid m_guid = Guid.Empty;
        public override void Remove()
        {
            _viewRemoving = this.ToView();
            this.m_guid = Guid.NewGuid();
            var mgr = new ObjectEventManager();
            mgr.Signal(this, "Removing", m_guid);

            // Order: the Removing event, the cascade-removing domain event, the Remove event with
            // the ID, then all subscriptions to this object are dropped before the base removal.
            DomainEventManager.Instance.Signal(this, new BOItemCascadeRemovingDomainEvent());

            mgr.Signal(this, "Remove", ID);
            mgr.UnsubscribeAll(this);
            base.Remove();
        }  

        #endregion

        public virtual void LoadByApplicationAndID(int iApplication, int iID)
        {
            DAO.LoadByApplicationAndID(iApplication, iID);
        }

        #region IApplicationAwarePublisher Members

        public int GetApplicationID()
        {
            return ApplicationID;
        }

        #endregion
    }
}

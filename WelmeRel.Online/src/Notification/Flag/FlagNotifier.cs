/*
 * A flag notifier that marks gate events against a single stored operation. Notify links the event
 * in the context to OperationID through a new FlagNotifierEventWriter, saving the event first if
 * it has no ID yet, and NotifyEnd removes that link. OperationID is held in the DAO that the
 * constructor gets from the factory, and the DAO property reads it back through a cast. Install
 * and Upgrade prune flag_notifier_operation rows before calling the base. Template export skips
 * this object, and its XML export and import only defer to the base.
 */
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Reflection;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Notification.Flag.DAO;
using Privitix.Templating;
using Privitix.Text;

namespace WelmeRel.Online.Notification.Flag
{
	[Loadable(Description = "Flag notifier",
		Installable = true)]
    public class FlagNotifier : Notifier
    {
        public FlagNotifier()
            : base()
        {
            // The DAO property casts DaoBaseObject to FlagNotifierDAOSQL, so the factory must
            // return that type or a subclass such as the MSSQL or MySQL variant.
            this.SetDaoObject(GateDAOFactory.GetDAOFactory().GetFlagNotifierDAO());
        }

        protected virtual FlagNotifierDAOSQL DAO
		{
			get
			{
				return (FlagNotifierDAOSQL)DaoBaseObject;
			}
		}

		/// <summary>
		/// Returns type
		/// </summary>
       public override string NotifierTypeName
       {
            get { return "NOTIFIER_TYPE_NAME_FLAG";}
       }

        /// <summary>
		/// Returns the ASCX control path
		/// </summary>
	   public override string VirtualASCXFilePath
	   {
            get { return "~/WebControls/Notifiers/FlagNotifierControl.ascx"; }
	   }

       /// <summary>
       /// Get/Set the associated operation for this notifier
       /// </summary>
       public int OperationID
       {
           get
           {
               return DAO.OperationID;
           }
           set
           {
               DAO.OperationID = value;
           }
       }

        public override List<TemplateVariable> VariableDependencies
        {
            get
            {
                // A new empty list on every call: the flag notifier uses no template variables.
                return new List<TemplateVariable>();
            }
        }

		#region Notify
		public override void Notify(NotificationContext context)
		{
			FlagNotifierEventWriter fnewEvent = new FlagNotifierEventWriter();

            WelmeRel.Online.Event.GateEventWriter gevEvent = context.Events;

            // With no event in the context, nothing is flagged.
            if (gevEvent != null)
            {
                // A LongID of 0 means the event has not been stored yet, so Update runs first so
                // that AddEvent receives the event's stored ID instead of 0.
                if (gevEvent.LongID == 0)
                    gevEvent.Update();

                fnewEvent.AddEvent(OperationID, gevEvent.LongID);
            }
		}

        public override void NotifyEnd(NotificationContext context)
        {
            FlagNotifierEventWriter fnewEvent = new FlagNotifierEventWriter();
            
            // This removes the same operation and event pair that Notify added.
            fnewEvent.RemoveEvent(OperationID, context.Events.LongID);
        }
		#endregion
        public override void Install(LoadableType typeInfo)
        {
            // Pruning runs before the base install, and the same happens on Upgrade.
            m_CleanFlagNotifierOperations();
 	        base.Install(typeInfo);
        }

        public override void Upgrade(LoadableType typeInfo)
        {
            m_CleanFlagNotifierOperations();

            base.Upgrade(typeInfo);
        }

        /// <summary>
        /// First deletes operations that have no link to a script plugin that is not deleted
        /// (deleted NULL or not 1). Then, for each operation_name, it keeps only the lowest ID. For
        /// example, with IDs 3, 5 and 9 all named "X", rows 5 and 9 each join to the lower 3 and
        /// are deleted, and 3 survives. The order matters: duplicates are removed only among
        /// operations that are still referenced.
        /// </summary>
        private void m_CleanFlagNotifierOperations()
        {
            // DELETE ops that are obviously removed
            DAOBase.ExecuteNonQuery("DELETE o FROM flag_notifier_operation o " +
                "WHERE NOT EXISTS (SELECT 1 FROM script_flag_notifier_operation so " +
                "JOIN script_plugin p ON p.script_plugin_id = so.script_plugin_id " +
                "WHERE so.flag_notifier_operation_id = o.flag_notifier_operation_id AND (p.deleted IS NULL OR p.deleted <> 1))");

            // DELETE duplicates
            DAOBase.ExecuteNonQuery("DELETE o1 FROM flag_notifier_operation o1 " +
                "JOIN flag_notifier_operation o2 ON o2.operation_name = o1.operation_name AND o2.flag_notifier_operation_id < o1.flag_notifier_operation_id");
        }

        /// <summary>
        /// true excludes this notifier from template processing.
        /// </summary>
        public override bool TemplateSkipObject
        {
            get { return true; }
        }

        public override void ExportObjectDataXML(Privitix.Templating.TemplateXmlWriter writer, Privitix.Templating.TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
        }

        public override void ImportObjectDataXML(Privitix.Templating.TemplateXmlNode node, Privitix.Templating.TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
        }
    }
}

using System;
using System.Collections.Generic;
using Privitix.Reflection;
using Privitix.Reflection.Web;
using Privitix.Validation;
using WelmeRel.Online.Notification.DAO;
using Privitix.DAO;
using Privitix.Localization;
using Privitix.Text;
using Privitix.Templating;

namespace WelmeRel.Online.Notification
{
    /// <summary>
    /// Base class that serves as an interface for doing some action when an event
    /// has occurred.
    /// </summary>
    [BaseType(Description="Capabel of notify external entities")]
    public abstract class Notifier : TypeInstance, ILoadableASCX, ITemplate, IValidatable
    {
        public enum ExecutionMode
        {
            Live,
            Offline,
            All,
        }

        /// <summary>
        /// Type of notification
        /// </summary>
        public enum NotificationMode
        {
            /// <summary>
            /// Notify when event starts
            /// </summary>
            Start,
            /// <summary>
            /// Notify when event ends
            /// </summary>
            End,
            /// <summary>
            /// Notify when event starts and when event ends
            /// </summary>
            Both
        }

        /// <summary>
        /// The default notifier group.
        /// </summary>
        public static readonly string DEFAULT_GROUP = "default";

        #region Notification abstract methods

        public abstract string NotifierTypeName { get; }

        /// <summary>
        /// This method is called when an event occurs.
        /// </summary>
        /// <param name="context">The information about the event that occured.</param>
        public abstract void Notify(NotificationContext context);

        #endregion

        #region ILoadableAscx implementation

        public abstract string VirtualASCXFilePath { get; }

        public virtual bool SupportUI
        {
            get { return true; }
        }

        public virtual bool ReadOnlyUI
        {
            get { return false; }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Returns a value specifying which execution mode this notifier operates in.
        /// </summary>
        public virtual ExecutionMode ExecMode
        {
            get { return ExecutionMode.Live; }
        }


        /// <summary>
        /// The notifier allowed instances.
        /// </summary>
        public virtual int InstancesAllowed
        {
            // A value of -1 places no limit on the number of instances allowed.
            get { return -1; }
        }

        /// <summary>
        /// The variables that this notifier depends on. 
        /// Variables that are dependend need to be resolved for 
        /// notification to succeed.
        /// </summary>
        public virtual List<TemplateVariable> VariableDependencies
        {
            get
            {
                return new List<TemplateVariable>();
            }
        }

        #endregion

        /// <summary>
        /// Parse a notifiers text strings and return a list of any variable dependencies 
        /// that they depend on, ie variables used in those text strings, must be resolved
        /// to run notification.
        /// </summary>
        /// <param name="strings">the strings</param>
        /// <returns>a list of TemplateVariables (only key is set).</returns>
        protected List<TemplateVariable> ParseVariableDependencies(IEnumerable<string> strings)
        {
            List<TemplateVariable> vars = new List<TemplateVariable>();
            TemplateParser tp = new TemplateParser();
            // Each variable found during parsing is recorded with only its key and a value of 0,
            // and is returned so that parsing can continue.
            tp.ResolveVariable += delegate(TemplateParser p, string strVariable)
                {
                    TemplateVariable var = new TemplateVariable(strVariable, 0);
                    vars.Add(var);
                    return var;
                };
            foreach (string strText in strings)
            {
                // Null and empty strings are skipped, so a notifier with no text has no
                // dependencies.
                if (string.IsNullOrEmpty(strText) == false)
                {
                    tp.Parse(strText);
                }
            }
            return vars;
        }

        public virtual void NotifyEnd(NotificationContext context)
        {
            
        }

        public virtual NotifyMode NotifyPending(NotificationContext context)
        {
            return NotifyMode.None;
        }

        public virtual void NotifyHistory(NotificationContext context)
        {

        }

        public string Name
        {
            get { return DAOBase.Name; }
            set { DAOBase.Name = value; }
        }

        public int ApplicationID
        {
            get { return DAOBase.ApplicationID; }
            set { DAOBase.ApplicationID = value; }
        }

        public NotificationMode Mode
        {
            get { return DAOBase.Mode; }
            set { DAOBase.Mode = value; }
        }

        public string NotifierGroup
        {
            get
            {
                String strNotifierGroup = DAOBase.NotifierGroup;
                // A null or empty stored group is reported as the default group.
                if (string.IsNullOrEmpty(strNotifierGroup))
                {
                    strNotifierGroup = DEFAULT_GROUP;
                }
                return strNotifierGroup;
            }

            set { DAOBase.NotifierGroup = value; }
        }

        /// <summary>
        /// Access the <see cref="DAOItem"/>, creating a <see cref="NotifierDAOSQL"/>
        /// if none has been set.
        /// </summary>
        /// <returns>the DAOItem responsible for manipulating object data to database</returns>
        protected override DAOItem DAOItem
        {
            get {
                // When no DAO was set by a subclass, a plain NotifierDAOSQL is created on first
                // access.
                if (base.DAOItem == null)
                {
                    SetDaoObject(new NotifierDAOSQL());
                }
                return base.DAOItem;
            }
        }

        protected virtual NotifierDAOSQL DAOBase
        {
            get { return (NotifierDAOSQL)DAOItem; }
        }

        protected int GetIntListHashCode(List<int> lstInts)
        {
            // XOR does not depend on order, so lists holding the same values in a different order
            // get the same hash. Any value appearing twice cancels itself out.
            int iHashCode = 0;
            foreach (int iInt in lstInts)
            {
                iHashCode ^= iInt;
            }
            return iHashCode;
        }

        /// <summary>
        /// This only checks that every element of lstA is in lstB. Extra elements in lstB are not
        /// detected, and two empty lists count as equal.
        /// </summary>
        protected bool CheckIntListsEqual(List<int> lstA, List<int> lstB)
        {
            bool bEquals = true;
            foreach (int iInt in lstA)
            {
                if (lstB.Contains(iInt) == false)
                {
                    bEquals = false;
                    break;
                }
            }
            return bEquals;
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} ID={1}", Name, ID);
        }

        public virtual string ModuleName
        {
            get { return "VehicleTracker"; }
        }

        protected override int ParentObjectID
        {
            get { return ApplicationID; }
        }

        protected override string ParentObjectType
        {
            get { return "WelmeRel.VehicleTracker.VehicleTrackerApplication"; }
        }

        public virtual void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            writer.WriteValue("Name", Name);
        }

        public virtual void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            // An imported notifier always belongs to the parent object of the import context, not
            // to the application it was exported from.
            ApplicationID = context.ParentObjectID;
            Name = node.ReadValue<string>("Name");
        }
    }
}

/*
 * Records changes to ReportWriter objects as user-action entries in the "Reports" category.
 * Register subscribes this handler type to ReportWriter's "Update" and "Removing" events. Process
 * then reads the publisher, operation name and argument, and fills in the supplied writer. The
 * argument's shape depends on the operation.
 */
using System;
using Privitix.Reflection;
using Privitix.ObjectEvent;
using Privitix.DAO;
using WelmeRel.Terminal;
using WelmeRel.Terminal.UserAction;

namespace WelmeRel.Reporting.v3.UserAction
{
    [Loadable(Description = "ReportWriter handler.",
        Installable = true)]
    public class ReportWriterHandler : UserActionEventHandlerBase
    {
        public override void Register(ObjectEventManager em)
        {
            em.Subscribe(0,
                typeof(ReportWriter),
                0,
                this.GetType(),
                "Update");
            em.Subscribe(0,
                typeof(ReportWriter),
                0,
                this.GetType(),
                "Removing");
        }

        public override void Process(Privitix.ObjectEvent.IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
            ReportWriter reportWriter = (ReportWriter)sender;
            writer.Category = "Reports";

            // Operation names match ignoring case; any other operation leaves only Category set.
            if (String.Compare(strOperation, "Update", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // The update argument is an object array holding a Guid at index 0 and an is-new
                // flag at index 1.
                object[] args = (object[])arg;
                Guid guid = (Guid)args[0];
                bool isNew = (bool)args[1];
                if (isNew)
                    writer.Message = String.Format("Added report '{1}' ({0}).", reportWriter.ID, reportWriter.Name);
                else if (guid == Guid.Empty)
                    writer.Message = String.Format("Updated report '{1}' ({0}).", reportWriter.ID, reportWriter.Name);
                else
                {
                    // A non-empty guid on an existing report loads the writer by that guid and
                    // confirms it, without setting a message.
                    writer.LoadByGuid(guid);
                    writer.Confirmed = true;
                }
            }
            else if (String.Compare(strOperation, "Removing", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Removing passes a bare Guid, which is stored on the writer with Confirmed set to
                // false.
                Guid guid = (Guid)arg;
                writer.Guid = guid;
                writer.Message = String.Format("Removed report '{1}' ({0}).", reportWriter.ID, reportWriter.Name);
                writer.Confirmed = false;
            }
        }
    }
}

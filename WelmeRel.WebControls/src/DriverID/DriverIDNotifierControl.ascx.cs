/*
 * Maps a driver ID notifier to and from a web form. FromNotifier shows only the localized type
 * name and ignores notifiers of other types. ToNotifier loads an existing notifier when the ID is
 * positive, then always overwrites its name with a fixed text and its application with the current
 * application.
 */
using System.Web.UI.WebControls;
using Privitix.Web.UI;
using WelmeRel.WebControls.Notifiers;
using WelmeRel.Online.Notification;
using Privitix.Text;
using WelmeRel.Online.DriverID;

namespace WelmeRel.WebControls.DriverID
{
    public class DriverIDNotifierControl : UserControlBase, INotifierControl
    {
        #region Controls

        protected Label lblNotifierTypeName;
        protected Label lblError;

        #endregion

        #region INotifierControl interface

        public void FromNotifier(Notifier notifier, ITemplateResolver templateResolver)
        {
            DriverIDNotifier dnn = notifier as DriverIDNotifier;

            if (dnn != null)
            {
                lblNotifierTypeName.Text = Lang.Server[dnn.NotifierTypeName];
            }
        }

        public Notifier ToNotifier(int iNotifierID)
        {
            DriverIDNotifier dnn = new DriverIDNotifier();

            if (iNotifierID > 0)
            {
                dnn.LoadByID(iNotifierID);
            }

            dnn.Name = "Driver ID notifier";
            dnn.ApplicationID = WebContext.Application.ID;
            
            return dnn;
        }

        #endregion
    }
}

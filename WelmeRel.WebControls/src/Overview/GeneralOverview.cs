/*
 * Renders the general overview of one user, identified by the userId query value, within the
 * current application. CreateContent runs from the base Page_Load. It reads the user record and
 * then the user's own tags, views, roles other than _Master, and accumulators. Each list is sorted
 * case-insensitively by name and bound to its own repeater. GetUserDetails builds a label and
 * value cell pair for one user property. accumulatorRepeater_ItemDataBound fills each accumulator
 * row with its localized current value and, for odometers, the device odometer setting.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Localization;
using Privitix.Reflection;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Directory;
using View = WelmeRel.Online.Directory.View;

namespace WelmeRel.WebControls.Overview
{
    [Loadable(Description = "General Overview.", Installable = false)]
    public class GeneralOverview : OverviewProvider
    {
        #region Controls

        protected Repeater tagRepeater;
        protected Repeater viewRepeater;
        protected Repeater roleRepeater;
        protected Repeater accumulatorRepeater;

        #endregion

        #region Private members

        /// <summary>
        /// Set in CreateContent; stays null when no user matches UserID.
        /// </summary>
        protected GateUserBag UserData;

        #endregion

        #region Public properties

        public override string VirtualASCXFilePath => "~/WebControls/Overview/GeneralOverview.ascx";

        public override int LoadOrder => 0;

        #endregion

        #region Protected members

        /// <summary>
        /// Every session may see this overview.
        /// </summary>
        public override bool HasAccess(Session session)
        {
            return true;
        }

        protected override void CreateContent()
        {
            //Get User properties
            GateUserReader gateUserReader = new GateUserReader();
            // Takes the first returned user; when the list is empty, UserData stays null.
            List<GateUserBag> userBags = new List<GateUserBag>(gateUserReader.GetUsersByIDs(new[] { UserID }, 0, -1));
            if (userBags.Count > 0)
                UserData = userBags[0];

            //Read user own Tags
            UserTagReader ownTagReader = new UserTagReader();
            var tags = new List<UserTag>(ownTagReader.GetByApplication(ApplicationID));
            // Reads all tags of the application and keeps only those whose member list contains
            // UserID.
            tags = tags.FindAll(t => t.UsersIDs.Contains(UserID));
            tags.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
            tagRepeater.DataSource = tags;
            tagRepeater.DataBind();

            //Get views
            ViewReader viewReader = new ViewReader();
            var views = new List<View>(viewReader.GetByApplicationAndUser(ApplicationID, UserID));
            views.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
            viewRepeater.DataSource = views;
            viewRepeater.DataBind();

            //Get roles
            PrivilegeManager pm = new PrivilegeManager();
            // The role named exactly _Master is left out of the list.
            var roles = new List<RoleTag>(pm.GetRoles(ApplicationID, UserID)).FindAll(r => r.Name != "_Master");
            roles.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
            roleRepeater.DataSource = roles;
            roleRepeater.DataBind();

            //Get accumulators
            AccumulatorReader accumulatorReader = new AccumulatorReader();
            var accumulators = new List<Accumulator>(accumulatorReader.GetByUserID(UserID));
            // A null accumulator, or one without a type, sorts under an empty key and so comes
            // before every named type.
            accumulators.Sort((a, b) => string.Compare(a != null && a.Type != null ? a.Type.Name : string.Empty, b != null && b.Type != null ? b.Type.Name : string.Empty, StringComparison.InvariantCultureIgnoreCase));
            accumulatorRepeater.DataSource = accumulators;
            accumulatorRepeater.DataBind();
        }

        protected string GetUserDetails(string langKey, string value)
        {
            // An empty or null value yields no cells at all, so absent properties leave no label
            // behind.
            if (string.IsNullOrEmpty(value))
                return "";
            
            // Only the value is HTML-encoded here. For example, langKey Phone with value a<b gives
            // the cells "Phone:" and "a&lt;b".
            return "<td class=\"bold\"><span data-lang>" + langKey + "</span>:</td><td>" + HttpUtility.HtmlEncode(value) + "</td>";
        }

        protected void accumulatorRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            Accumulator accumulator = e.Item.DataItem as Accumulator;
            Literal nameLiteral = e.Item.FindControl("nameLiteral") as Literal;
            Literal valueLiteral = e.Item.FindControl("valueLiteral") as Literal;
            Literal odometerTypeLiteral = e.Item.FindControl("odometerType") as Literal;

            // The row is left unchanged when the item is not an Accumulator or any of the three
            // literals is missing.
            if (accumulator != null && nameLiteral != null && valueLiteral != null && odometerTypeLiteral != null)
            {
                AccumulatorType type = accumulator.Type;
                AccumulatorData data = accumulator.GetCurrentData();
                nameLiteral.Text = type != null ? HttpUtility.HtmlEncode(type.Name) : string.Empty;
                // The MeasureKey of the current data selects the unit used to localize the numeric
                // value.
                valueLiteral.Text = WebContext.Locale.LocalizeValue(data.MeasureKey, data.Value, typeof(double), new FormatOptions());

                // Only odometers show the extra text, in the form " (Use Device Odometer: True)"
                // with localized words. Every other accumulator hides this literal.
                Odometer odometer = accumulator as Odometer;
                if (odometer != null)
                {
                    odometerTypeLiteral.Visible = true;
                    odometerTypeLiteral.Text = " (" + Privitix.Directory.Session.CurrentSession.Locale.Lang
                        .Modules["VehicleTracker"].Server["Use Device Odometer"] + ": " + (odometer.UseDeviceOdometer ?
                        Privitix.Directory.Session.CurrentSession.Locale.Lang.Modules["GenericComponents"].Server["True"] :
                        Privitix.Directory.Session.CurrentSession.Locale.Lang.Modules["GenericComponents"].Server["False"]) + ")";
                }
                else
                {
                    odometerTypeLiteral.Visible = false;
                }
            }
        }

        #endregion

    }
}

/*
 * For one user, lists each manageable privilege that the user's Normal roles grant and that the
 * _Master role also holds, together with the granting roles. CreateContent first groups the roles
 * by privilege ID, then sorts the privileges by name. For privileges with instance-level access it
 * then collects the application's objects whose access restriction, on both _Master and a granting
 * role, matches the privilege's kind. HasAccess requires the session to hold
 * _EditApplicationPrivileges. PrivilegeRepeater_ItemDataBound binds each object list to a nested
 * repeater, and ProduceRoleList renders a list of roles as links.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Privitix;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Directory.Security;
using Privitix.DAO;

namespace WelmeRel.WebControls.Overview
{
    [Loadable(Description = "Privilege Overview.", Installable = false)]
    public class PrivilegeOverview : OverviewProvider
    {
        #region Controls

        protected Repeater privilegeRepeater;

        #endregion

        #region private class

        /// <summary>
        /// One row of the outer repeater: a privilege, the roles that grant it, and, for
        /// instance-level privileges, the objects it covers.
        /// </summary>
        protected class PrivilegeElement
        {
            public Privilege Privilege
            {
                get;
                private set;
            }

            public List<RoleTag> Roles
            {
                get;
                private set;
            }

            public List<BOElement> Objects
            {
                get;
                private set;
            }

            public PrivilegeElement(Privilege privilege)
            {
                Privilege = privilege;
                Roles = new List<RoleTag>();
                Objects = new List<BOElement>();
            }
        }

        /// <summary>
        /// One covered object, together with the granting roles whose restriction on it matches.
        /// </summary>
        protected class BOElement
        {
            public IBORepresentation BO
            {
                get;
                private set;
            }

            public List<RoleTag> Roles
            {
                get;
                private set;
            }

            public BOElement(IBORepresentation bo)
            {
                BO = bo;
                Roles = new List<RoleTag>();
            }
        }

        #endregion

        #region Public Properties

        public override string VirtualASCXFilePath => "~/WebControls/Overview/PrivilegeOverview.ascx";

        public override int LoadOrder => 50;

        #endregion

        #region Protected Methods

        public override bool HasAccess(Session session)
        {
            return session.CheckApplicationPrivilege("_EditApplicationPrivileges");
        }

        protected override void CreateContent()
        {
            PrivilegeManager manager = new PrivilegeManager();

            List<RoleTag> roles = new List<RoleTag>(manager.GetRoles(ApplicationID, UserID));
            // May be null; in that case the first loop adds no privileges and the overview stays
            // empty.
            RoleTag master = manager.GetRole(ApplicationID, "_Master");

            // Sorting the roles first keeps each privilege's Roles list in name order.
            roles.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));

            Dictionary<int, PrivilegeElement> privilegeElements = new Dictionary<int, PrivilegeElement>();

            foreach (RoleTag role in roles)
            {
                // A role counts only when the user is a member of it and its kind is Normal.
                if (role.IsInTag(UserID) && role.Kind == RoleTagKind.Normal)
                {
                    foreach (Privilege privilege in role.Privileges)
                    {
                        // A privilege is listed only when it is manageable and also part of the
                        // _Master role.
                        if (privilege.Managable && master != null && master.Privileges.Contains(privilege))
                        {
                            PrivilegeElement element = null;
                            // Keyed by privilege ID, so a privilege granted by several roles
                            // yields a single element. For example, roles Admin and Ops both
                            // granting privilege 12 give one element with Roles [Admin, Ops].
                            if (privilegeElements.TryGetValue(privilege.ID, out element))
                            {
                                element.Roles.Add(role);
                            }
                            else
                            {

                                element = new PrivilegeElement(privilege);
                                element.Roles.Add(role);
                                privilegeElements.Add(privilege.ID, element);
                            }
                        }
                    }
                }
            }

            List<PrivilegeElement> listElements = new List<PrivilegeElement>(privilegeElements.Values);

            listElements.Sort((a, b) => string.Compare(a.Privilege.Name, b.Privilege.Name, StringComparison.InvariantCultureIgnoreCase));

            foreach (PrivilegeElement element in listElements)
            {
                Privilege privilege = element.Privilege;
                // For Deny privileges an object matches when its restriction is present; for any
                // other kind it matches when the restriction is absent.
                bool hasAccess = privilege.Kind == PrivilegeKind.Deny;
                if (privilege.SupportInstanceLevelAccess)
                {
                    IBORepresentationReader reader = privilege.GetBORepresentationReader();
                    // A privilege without a reader keeps its roles but gets no objects.
                    if (reader == null)
                        continue;

                    IEnumerable<IBORepresentation> bos = reader.GetByApplication(ApplicationID);

                    foreach (IBORepresentation bo in bos)
                    {
                        // Objects that do not match on _Master are skipped before any role is
                        // checked. master cannot be null here, because elements are only created
                        // when it was found.
                        bool boMatch = (master.ContainsAccessRestriction(privilege.Name, bo.ID) == hasAccess);
                        if (!boMatch)
                            continue;

                        BOElement boElement = null;

                        // An object gets a BOElement only when at least one granting role matches
                        // it.
                        foreach (RoleTag role in element.Roles)
                        {
                            if (role.Kind == RoleTagKind.Normal &&
                                (role.ContainsAccessRestriction(privilege.Name, bo.ID) == hasAccess))
                            {
                                if (boElement == null)
                                {
                                    boElement = new BOElement(bo);
                                }

                                boElement.Roles.Add(role);
                            }
                        }

                        if (boElement != null)
                        {
                            element.Objects.Add(boElement);
                        }
                    }
                }
            }

            privilegeRepeater.DataSource = listElements;
            privilegeRepeater.DataBind();
        }

        protected void PrivilegeRepeater_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            PrivilegeElement data = (e.Item.DataItem as PrivilegeElement);

            if (data == null)
                return;

            PlaceHolder phObjects = e.Item.FindControl("phObjects") as PlaceHolder;

            // The nested placeholder is made visible only for instance-level privileges; otherwise
            // it keeps the visibility set in the markup.
            if (data.Privilege.SupportInstanceLevelAccess && phObjects != null)
            {
                phObjects.Visible = true;

                Repeater repObjects = phObjects.FindControl("boRepeater") as Repeater;

                if (repObjects != null)
                {
                    repObjects.DataSource = data.Objects;
                    repObjects.DataBind();
                }
            }
        }

        protected string ProduceRoleList(List<RoleTag> roles)
        {
            StringBuilder roleList = new StringBuilder();

            foreach (RoleTag role in roles)
            {
                // Every role becomes a link, with no privilege check of the kind GetLink performs.
                roleList.Append("<a href='JavaScript:Privitix.RoleForm.open(" + role.ID + ")'>");
                roleList.Append(HttpUtility.HtmlEncode(role.Name));
                roleList.Append("</a>");
                roleList.Append(", ");
            }

            // Drops the trailing ", " and wraps the result in brackets. For example, Admin (ID 3)
            // and Ops (ID 8) give "(<a …open(3)'>Admin</a>, <a …open(8)'>Ops</a>)". An empty list
            // returns an empty string.
            if (roleList.Length >= 2)
            {
                roleList.Length -= 2;
                roleList.Append(")");
                roleList.Insert(0, "(");
            }

            return roleList.ToString();
        }

        #endregion
    }
}

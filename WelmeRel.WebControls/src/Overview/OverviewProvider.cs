/*
 * Base class for user overview controls that are loaded as loadable ASCX types. Each subclass
 * supplies its ASCX path, load order and access rule, and builds its content in CreateContent.
 * Page_Load calls CreateContent after the base load; any exception is logged and hides the control
 * instead of failing the page. The helpers read the target user from the query string and the
 * application from the web context. GetLink renders a name as an edit link only when the session
 * holds the matching privilege, and each privilege check is cached per instance.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Web;
using Privitix.Directory;
using Privitix.DAO;
using Privitix.Directory.Security;
using Privitix.Web.UI;
using Privitix.Reflection;
using Privitix.Reflection.Web;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;

namespace WelmeRel.WebControls.Overview
{
    [BaseType(Description = "User Overview Provider base.")]
    public abstract class OverviewProvider : UserControlBase, ILoadableASCX
    {
        #region Logger

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        #endregion

        #region Protected Members

        /// <summary>
        /// Maps a privilege name to the CheckAccess result, filled on first use and kept for this
        /// control instance.
        /// </summary>
        protected Dictionary<string, bool> m_access = new Dictionary<string, bool>();

        protected abstract void CreateContent();

        #endregion

        #region Public Members

        public abstract string VirtualASCXFilePath { get; }

        public abstract int LoadOrder { get; }

        public abstract bool HasAccess(Session session);

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);

            try
            {
                CreateContent();
            }
            catch (Exception ex)
            {
                m_nlog.Error("Error when trying to create the content of overview control");
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                Visible = false;
            }
        }

        #endregion

        #region Public Properties

        protected int UserID
        {
            get
            {
                // Parsed on every read. A missing or non-numeric userId throws, and inside
                // CreateContent that ends with the control hidden.
                return int.Parse(Request.QueryString["userId"]);
            }
        }

        protected int ApplicationID
        {
            get
            {
                return WebContext.Application.ID;
            }
        }

        #endregion

        #region Public methods

        protected bool CheckAccess(string privilegeName)
        {
            bool hasAccess = false;

            // The first check of a name asks the session and stores the answer. A repeater with
            // many links therefore costs one session lookup per privilege.
            if (m_access.TryGetValue(privilegeName, out hasAccess))
            {
                return hasAccess;
            }
            else
            {
                hasAccess = WebContext.Session.CheckApplicationPrivilege(privilegeName);
                m_access.Add(privilegeName, hasAccess);
                return hasAccess;
            }
        }

        protected string GetLink(EventExpressionEvaluator eee)
        {
            if (CheckAccess("_EditEventRule"))
            {
                // The name is HTML-encoded, and the numeric ID is written unquoted into the
                // JavaScript call.
                return "<a href='JavaScript:Privitix.EventRuleForm.open(" + eee.ID + ")'>" + HttpUtility.HtmlEncode(eee.Name) + "</a>";
            }
            else
                return HttpUtility.HtmlEncode(eee.Name);
        }

        protected string GetLink(UserTag ut)
        {
            // Only Normal tags can become links; other kinds show the encoded name even for users
            // with edit rights.
            if (ut.Kind == UserTagKind.Normal && CheckAccess("_EditTags"))
            {
                return "<a href='JavaScript:Privitix.TagForm.open(" + ut.ID + ")'>" + HttpUtility.HtmlEncode(ut.Name) + "</a>";
            }
            else
                return HttpUtility.HtmlEncode(ut.Name);
        }

        protected string GetLink(View view)
        {
            if (CheckAccess("_EditViews"))
            {
                return "<a href='JavaScript:Privitix.ViewForm.open(" + view.ID + ")'>" + HttpUtility.HtmlEncode(view.Name) + "</a>";
            }
            else
                return HttpUtility.HtmlEncode(view.Name);
        }

        protected string GetLink(RoleTag role)
        {
            // Only Normal roles can become links, and only for sessions holding
            // _EditApplicationPrivileges.
            if (role.Kind == RoleTagKind.Normal && CheckAccess("_EditApplicationPrivileges"))
            {
                return "<a href='JavaScript:Privitix.RoleForm.open(" + role.ID + ")'>" + HttpUtility.HtmlEncode(role.Name) + "</a>";
            }
            else
                return HttpUtility.HtmlEncode(role.Name);
        }

        #endregion

        #region ILoadableASCX interface members

        /// <summary>
        /// The ILoadableASCX hooks perform no action here, and Dependencies returns null.
        /// </summary>
        public void Load(LoadableType loadableType)
        {
        }

        public void Install(LoadableType loadableType)
        {
        }

        public void Upgrade(LoadableType loadableType)
        {
        }

        public List<Type> Dependencies
        {
            get
            {
                return null;
            }
        }

        #endregion
    }
}

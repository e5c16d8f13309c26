/*
 * Base for user controls that show and edit one role's privileges as nested repeaters: categories,
 * the privileges in each category, the objects each privilege covers, and a plugins group. The
 * role manager comes from InitControl, or from ApplicationID and ApplicationBOType on first bind.
 * Binding and saving both read the role manager and the unfiltered layout that InitControl stores.
 * GetCurrentRoleTag caches the edited role: SetRoleTag replaces it, and when neither has run it
 * falls back to the application's "_Master" role. Save walks the same repeater tree back into a
 * FeatureCollection, writes it to that role, and clears authentication caches locally and on the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

using Privitix;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Nmea.Command;
using Privitix.Web;
using Privitix.Web.UI;
using Privitix.Web.UI.Access;

using WelmeRel.Client;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Tcp;

using NLog;

namespace WelmeRel.WebControls
{
    public abstract class PrivilegeControlBase : UserControlBase
    {
        private Logger m_nlog = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set by InitControl, set by Core_DataBind when still null, and replaced by Save. Every
        /// category, privilege, object and plugin lookup goes through it, so binding handlers must
        /// not run before one of those.
        /// </summary>
        private RoleManager m_roleMgr = null;
        /// <summary>
        /// Role being edited. GetCurrentRoleTag fills it lazily and SetRoleTag fills it directly;
        /// once set it is reused for the control's lifetime.
        /// </summary>
        private RoleTag m_rtRole = null;
        /// <summary>
        /// Layout before filtering, passed to InitControl. GetObjects and Core_DataBound compare
        /// privilege and object names against its page and content titles to drop pages and content
        /// no longer in it.
        /// </summary>
        private TabLayout m_unfilteredLayout;
        /// <summary>
        /// Identifies the application whose roles are edited: used to load its "_Master" role and,
        /// when InitControl has not run, to build the role manager.
        /// </summary>
        protected abstract int ApplicationID { get; set; }
        /// <summary>
        /// Compared against the SiteAdmin application type name in GetObjects, and matched exactly
        /// against each plugin's ApplicationBoTypes in GetPlugins.
        /// </summary>
        protected abstract string ApplicationBOType { get; set; }
        /// <summary>
        /// Returns the cached role, first defaulting it to the application's "_Master" role when
        /// SetRoleTag has not been called. Virtual, so a derived control can supply the edited role
        /// another way.
        /// </summary>
        protected virtual RoleTag GetCurrentRoleTag( )
        {
            if( m_rtRole == null )
            {
                PrivilegeManager mgrPriv = new PrivilegeManager();
                m_rtRole = mgrPriv.GetRole( ApplicationID, "_Master" );
            }
            return m_rtRole;
        }
        /// <summary>
        /// Selects the role to edit by ID and throws unless the session's application is the
        /// SiteAdmin application. The lookup uses a role manager for the session's application, not
        /// ApplicationID.
        /// </summary>
        public void SetRoleTag( int iRoleID )
        {
            if( Privitix.Directory.Session.CurrentSession.Application.GetType().FullName != "WelmeRel.SiteAdminApplication.SiteAdminApplication" )
            {
                throw new AuthorizationException( "SiteAdmin roles can be edited only from SiteAdmin application." );
            }

            RoleManager roleMgr = new RoleManager( Privitix.Directory.Session.CurrentSession.ApplicationID, "WelmeRel.SiteAdminApplication.SiteAdminApplication" );
            m_rtRole = roleMgr.GetRoleByID( iRoleID );
        }
        protected virtual List<Privilege> GetPrivileges( )
        {
            return m_roleMgr.GetPrivileges();
        }
        protected Privilege GetPrivilegeByName( string strName )
        {
            return m_roleMgr.GetPrivilegeByName( strName );
        }
        /// <summary>
        /// Lists the objects of priv to show for the edited role. For the SiteAdmin application it
        /// first grants "_Master" every object that "_Master" lacks, then reloads "_Master". A
        /// non-master role sees only objects "_Master" has access to, unless the privilege uses
        /// application-local objects. Layout content objects are then dropped when the layout page
        /// titled like the privilege has no content with that name.
        /// </summary>
        protected List<IBORepresentation> GetObjects( Privilege priv )
        {
            RoleTag rtMaster = null;
            RoleTag rtCurrent = GetCurrentRoleTag();
            // Access means ContainsAccessRestriction equals this flag. For an Allow privilege a
            // restriction entry grants access; for any other kind, the absence of an entry does.
            bool bPrivilegeKindAllow = ( priv.Kind == PrivilegeKind.Allow );
            PrivilegeManager mgrPriv = new PrivilegeManager();
            rtMaster = mgrPriv.GetRole( ApplicationID, "_Master" );
            List<IBORepresentation> lstBOR = m_roleMgr.GetObjects( priv );
            if( ApplicationBOType == "WelmeRel.SiteAdminApplication.SiteAdminApplication" )
            {
                // Objects "_Master" has no access to by the rule above. For example, under an
                // Allow privilege, an object with no restriction entry lands here.
                List<IBORepresentation> lstBORNoAccess = lstBOR.FindAll( delegate(IBORepresentation bor) 
                { 
                    return !( rtMaster.ContainsAccessRestriction( priv.Name, bor.ID ) == bPrivilegeKindAllow ); 
                } );
                if( lstBORNoAccess.Count > 0 )
                {
                    // "_Master" is loaded by name into a writer, and each object it lacks is set
                    // to access true, so afterwards it covers the whole list.
                    RoleTagWriter rtw = new RoleTagWriter();
                    rtw.LoadByName( "_Master", ApplicationID );
                    lstBORNoAccess.ForEach( delegate( IBORepresentation bor ) { rtw.SetObjectAccess( priv, bor, true ); } );
                    rtw.Update();
                }
            }
            // Loaded again so the filter below sees the writes just made.
            rtMaster = mgrPriv.GetRole( ApplicationID, "_Master" );
            List<IBORepresentation> lstBORAccess = lstBOR.FindAll( delegate(IBORepresentation bor) 
            {
                // The master role itself, and privileges over application-local objects, keep
                // every object.
                if( ( rtCurrent.ID == rtMaster.ID ) || priv.ApplicationLocalObjects )
                {
                    return true;
                }
                return rtMaster.ContainsAccessRestriction( priv.Name, bor.ID ) == bPrivilegeKindAllow; 
            } );
            // Removes content that has been removed from layout
            lstBORAccess.RemoveAll( delegate(IBORepresentation o) 
            {
                // Only objects representing layout content are checked against the layout; all
                // other objects are kept.
                if( o.RepresentingBOType == typeof( LayoutControlWriter ) )
                {
                    TabLayout.Page pgPrivilege = m_unfilteredLayout.Pages.Find( delegate(TabLayout.Page pg){ return pg.Title == priv.Name; } );                        
                    if( pgPrivilege.Content.Find( delegate( TabLayout.Page.ContentBase c){ return c.Title == o.Name; }) == null )
                    {
                        return true;
                    }
                }
                return false;
            } );
            return lstBORAccess;
        }
        /// <summary>
        /// A master role gets every plugin; any other role gets only plugins "_Master" holds
        /// "_UsePlugin" access for. In both cases the item must be a script plugin bag whose
        /// ApplicationBoTypes contains ApplicationBOType.
        /// </summary>
        protected List<IBORepresentation> GetPlugins( )
        {
            PrivilegeManager mgrPriv = new PrivilegeManager();
            RoleTag rtMaster = mgrPriv.GetRole( ApplicationID, "_Master" );
            RoleTag rtCurrent = GetCurrentRoleTag();
            List<IBORepresentation> lstPlugins = m_roleMgr.GetPlugins().FindAll( delegate(IBORepresentation bor)
            {
                if( ( rtCurrent.ID == rtMaster.ID ) || rtMaster.ContainsAccessRestriction( "_UsePlugin", bor.ID ) )
                {
                    Privitix.Web.Script.Plugin.ScriptPluginBag pluginBag = bor as Privitix.Web.Script.Plugin.ScriptPluginBag;
                    return ( ( pluginBag != null ) && Array.Exists<string>( pluginBag.ApplicationBoTypes, delegate( string s ){ return s.Equals( ApplicationBOType ); } ) );
                }
                return false;
            } );
            return lstPlugins;
        }
        /// <summary>
        /// Sets the role manager for the given application and keeps the unfiltered layout. Pages
        /// filtering and layout content filtering read that layout, so this must run before
        /// binding.
        /// </summary>
        public virtual void InitControl(Privitix.Directory.Application app, TabLayout unfilteredLayout)
        {
            m_roleMgr = new RoleManager( app.ID, app.BOType );
            m_unfilteredLayout = unfilteredLayout;
        }
        protected void Core_DataBind( Repeater repeaterCore )
        {
            // As in Save: a control whose page does not call InitControl (VehicleTracker's Admin.aspx) gets its role
            // manager from ApplicationID and ApplicationBOType.
            if( m_roleMgr == null )
                m_roleMgr = new RoleManager( ApplicationID, ApplicationBOType );
            // Each category becomes a row of the outer repeater, and Core_DataBound binds that
            // row's privileges.
            List<string> category = m_roleMgr.GetCategories();

            RoleTag rtRole = GetCurrentRoleTag(); // the edited role (the field is set only by the base's own lookup)
            // Only Normal roles of the session's own application lose the category; roles of other
            // applications or other kinds keep it.
            if( ( rtRole.Kind == RoleTagKind.Normal ) && ( rtRole.ApplicationID == Privitix.Directory.Session.CurrentSession.ApplicationID ) )
            {
                category.Remove("Pages"); // Prevent a user from editing own visible pages in UI
            }

            // Bind repeaterCore
            repeaterCore.DataSource = category;
            repeaterCore.DataBind();
        }
        /// <summary>
        /// Binds one category row. For "Pages" it keeps only privileges whose name matches a page
        /// title in the unfiltered layout. When no privileges remain, the whole category
        /// placeholder is hidden instead of binding an empty repeater.
        /// </summary>
        protected void Core_DataBound(object sender, RepeaterItemEventArgs e)
        {
            string strCategory = e.Item.DataItem.ToString();
            List<Privilege> lstPrivileges = m_roleMgr.GetPrivilegesByCategory( strCategory );
            
            // Remove pages that has been removed using HTML editor
            if(strCategory == "Pages")
            {
                lstPrivileges.RemoveAll( delegate(Privilege priv) 
                {
                    if(m_unfilteredLayout.Pages.Find(delegate( TabLayout.Page tab){ return tab.Title == priv.Name; }) == null)
                    {
                        return true;
                    }
                    return false;
                });
            }
            
            if(lstPrivileges.Count > 0)
            {
                Repeater rpPrivileges = (e.Item.FindControl("RepeaterPrivileges") as Repeater);
                rpPrivileges.DataSource = lstPrivileges;
                rpPrivileges.DataBind();
            }
            else
            {
                PlaceHolder phCategory = ( e.Item.FindControl("PlaceHolderCategory") as PlaceHolder );
                phCategory.Visible = false;
            }
        }
        /// <summary>
        /// Handler for privilege rows under a category. It passes null as the category flag, so no
        /// plugin checkbox can disable these privileges.
        /// </summary>
        protected void CorePrivileges_DataBound(object sender, RepeaterItemEventArgs e)
        {
            m_PrivilegesDataBind( GetCurrentRoleTag(), e, null );
        }
        /// <summary>
        /// The plugins group is hidden when the edited role has no visible plugins; the repeater is
        /// still bound, to the empty list.
        /// </summary>
        protected void Plugins_DataBind( Repeater repeaterPlugins, System.Web.UI.HtmlControls.HtmlGenericControl placeHolderPlugins )
        {
            List<IBORepresentation> lstBORAccess = GetPlugins();
            placeHolderPlugins.Visible = lstBORAccess.Count > 0;  // Plugins group

            repeaterPlugins.DataSource = lstBORAccess;
            repeaterPlugins.DataBind();
        }
        /// <summary>
        /// Binds one plugin row. Its checkbox shows whether the edited role holds "_UsePlugin" for
        /// the plugin. If a privilege category carries the plugin's name, those privileges are
        /// bound beneath it and the row is styled as a folder, otherwise as a doc.
        /// </summary>
        protected void Plugins_DataBound(object sender, RepeaterItemEventArgs e)
        {
            if( e.Item.DataItem is IBORepresentation )
            {
                IBORepresentation bor = (IBORepresentation)e.Item.DataItem;
                List<Privilege> lstPriv = m_roleMgr.GetPrivilegesByCategory( bor.Name );

                RoleTag rtCurrent = GetCurrentRoleTag();
                CheckBox checkBoxCategory = ( e.Item.FindControl("CheckBoxCategory") as CheckBox );
                checkBoxCategory.Checked = rtCurrent.ContainsAccessRestriction( "_UsePlugin", bor.ID );  // This plugin is allowed to use. Not to allow default plugins categories.

                System.Web.UI.HtmlControls.HtmlGenericControl liCategory = ( e.Item.FindControl("liCategory") as System.Web.UI.HtmlControls.HtmlGenericControl );
                liCategory.Attributes.Add( "class", ( lstPriv.Count > 0 ) ? "folder" : "doc" );                
                if( lstPriv.Count > 0 ) // Plugins group is level not leaf
                {
                    Repeater rpPrivileges = ( e.Item.FindControl("RepeaterPrivileges") as Repeater );
                    // Attached per plugin row so each privilege row receives this plugin's
                    // checkbox state. An unchecked plugin therefore disables its privileges'
                    // checkboxes.
                    rpPrivileges.ItemDataBound += delegate( object sender2, RepeaterItemEventArgs e2 )
                    {
                        m_PrivilegesDataBind( GetCurrentRoleTag(), e2, checkBoxCategory.Checked );
                    };

                    rpPrivileges.DataSource = lstPriv;
                    rpPrivileges.DataBind();
                }
            }
        }
        /// <summary>
        /// Fills one privilege row for rtCurrent: a checked state from the role's privilege list, a
        /// folder or doc class, and an object sublist from GetObjects. bCategory is null for
        /// category rows and the plugin's checkbox state for plugin rows. Rows without both
        /// CheckBoxPrivilege and liPrivilege are left untouched.
        /// </summary>
        private void m_PrivilegesDataBind(RoleTag rtCurrent, RepeaterItemEventArgs e, bool? bCategory ) 
        {
            if( e.Item.DataItem is Privilege )
            {
                Privilege priv = (Privilege)e.Item.DataItem ;                
                bool bPrivilegeKindAllow = ( priv.Kind == PrivilegeKind.Allow );

                CheckBox checkBoxPrivilege = ( e.Item.FindControl("CheckBoxPrivilege") as CheckBox );
                System.Web.UI.HtmlControls.HtmlGenericControl liPrivilege = ( e.Item.FindControl("liPrivilege") as System.Web.UI.HtmlControls.HtmlGenericControl ); 
                
                if( checkBoxPrivilege != null && liPrivilege != null)
                {
                    checkBoxPrivilege.Checked = rtCurrent.Privileges.Contains( priv );

                    // Only these privileges get objects. For example, SupportInstanceLevelAccess
                    // true with ApplicationLocalObjects false gives "folder" and calls GetObjects.
                    bool bHasSubobjects = priv.SupportInstanceLevelAccess && !priv.ApplicationLocalObjects;
                    liPrivilege.Attributes.Add( "class", ( bHasSubobjects ) ? "folder" : "doc" );

                    // Hide privilege if off
                    if( priv.Name == "_UseReports" && !checkBoxPrivilege.Checked )
                    {
                        e.Item.Visible = false;
                    }

                    // Category off
                    if( !( bCategory ?? false ) && ( bCategory != null ) )
                    {
                        checkBoxPrivilege.InputAttributes.Add( "disabled", "disabled" );
                    }

                    // Objects
                    List<IBORepresentation> lstBORAccess = ( bHasSubobjects ) ? GetObjects( priv ) : new List<IBORepresentation>();
                    if( lstBORAccess.Count > 0 )
                    {
                        PlaceHolder phObjects = ( e.Item.FindControl("PlaceHolderObjects") as PlaceHolder );
                        phObjects.Visible = true;

                        Repeater rpObjects = ( e.Item.FindControl("RepeaterObjects") as Repeater );
                        // An object box is checked only when the privilege is checked and the role
                        // passes the same restriction test GetObjects uses. Under an unchecked
                        // privilege every object box ends up unchecked and disabled.
                        rpObjects.ItemDataBound += delegate( object sender2, RepeaterItemEventArgs e2 )
                        {
                            IBORepresentation bor = ( e2.Item.DataItem as IBORepresentation );
                            CheckBox checkBoxObject = ( e2.Item.FindControl("CheckBoxObject") as CheckBox );
                            if( bor != null && checkBoxObject != null )
                            {
                                checkBoxObject.Checked = ( checkBoxPrivilege.Checked && ( rtCurrent.ContainsAccessRestriction( priv.Name, bor.ID ) == bPrivilegeKindAllow ) );
                                if( !checkBoxPrivilege.Checked && !checkBoxObject.Checked )
                                {
                                    checkBoxObject.InputAttributes.Add( "disabled", "disabled" );
                                }
                            }
                        };

                        rpObjects.DataSource = lstBORAccess;
                        rpObjects.DataBind();
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the edited role's features from the posted checkbox state and writes them. The
        /// role manager is rebuilt here from ApplicationID and ApplicationBOType, replacing any
        /// manager set by InitControl. repeaterPlugins may be null, in which case only categories
        /// are read.
        /// </summary>
        protected void Save( Repeater repeaterCore, Repeater repeaterPlugins )
        {
            m_roleMgr = new RoleManager( ApplicationID, ApplicationBOType );

            FeatureCollection features = new FeatureCollection();

            // Save data to memory
            foreach( RepeaterItem ri in repeaterCore.Items )
            {
                m_GetCore( ri, features );
            }
            if(repeaterPlugins != null)
            {
                m_GetPlugins( repeaterPlugins, features );
            }
            
            RoleTag rt = GetCurrentRoleTag();
            RoleTagWriter rtw = new RoleTagWriter();
            // The edited role is loaded by ID into a writer, so the features are saved to that
            // role.
            rtw.LoadByID( rt.ID );

            m_roleMgr.Save( features, rtw );

            // The local authentication cache is cleared first, then the server's cache through a
            // trusted command socket. A failure in the socket step is only logged, so Save still
            // returns normally.
            AuthenticationManager.Clear();
            try
            {
                WelmeRelClientTrust cmdSocket = new WelmeRelClientTrust(); // Best attempt, no error message sent to client
                cmdSocket.ConnectTrusted();
                cmdSocket.CmdToServer(
                    new Cache( new AuthenticationManager(), ICacheAction.Clear, null ) );
                cmdSocket.Disconnect();
            }
            catch(Exception ex)
            {
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
            }
        }
        /// <summary>
        /// Reads one repeater row. Each privilege is looked up by its checkbox text and added with
        /// its checked state. Objects are read only for checked instance-level privileges, and each
        /// object's ID comes from a hidden field. An unparsable ID is logged and throws
        /// ArgumentException; an ID whose lookup yields ID 0 or less is skipped.
        /// </summary>
        private void m_GetCore( RepeaterItem ri, FeatureCollection features )
        {
            Repeater repeaterPrivileges = ( ri.FindControl("RepeaterPrivileges") as Repeater );
            
            foreach( RepeaterItem riPrivileges in repeaterPrivileges.Items )
            {
                CheckBox checkBoxPrivilege = ( riPrivileges.FindControl("CheckBoxPrivilege") as CheckBox ) ;
                Privilege priv = m_roleMgr.GetPrivilegeByName( checkBoxPrivilege.Text );
                Feature feature = features.Add( priv, checkBoxPrivilege.Checked );
                
                // Unchecked privileges store no object entries, matching the disabled object boxes
                // shown at bind time.
                if( checkBoxPrivilege.Checked && priv.SupportInstanceLevelAccess )
                {
                    Repeater repeaterObjects = (riPrivileges.FindControl("RepeaterObjects") as Repeater);
                    foreach( RepeaterItem riObjects in repeaterObjects.Items )
                    {
                        CheckBox checkBoxObject = ( riObjects.FindControl("CheckBoxObject") as CheckBox ) ;
                        HiddenField hiddenFieldObject = ( riObjects.FindControl("HiddenFieldObjectValue") as HiddenField ) ;
                        int iObjectID = 0;
                        if(!Int32.TryParse( hiddenFieldObject.Value, out iObjectID ))
                        {
                            string strMsg = String.Format( "Could not parse Privilege->ObjectID for Privilege: {0} from string value: {1}", priv, hiddenFieldObject.Value );
                            m_nlog.Error( strMsg );
                            throw new ArgumentException( strMsg );
                        }
                        IBORepresentation bor = m_roleMgr.GetObjectByID( iObjectID, priv );
                        if( bor.ID > 0 )
                        {
                            feature.AddObject( bor, checkBoxObject.Checked );
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds "_UsePlugin" as granted. Then, for each plugin row, it adds the plugin as an object
        /// with its checkbox state and reads the row's nested privileges. Nothing is added when the
        /// "_UsePlugin" lookup returns ID 0 or less.
        /// </summary>
        private void m_GetPlugins( Repeater repeaterPlugins, FeatureCollection features )
        {
            Privilege pUsePlugin = m_roleMgr.GetPrivilegeByName( "_UsePlugin" );
            if(pUsePlugin.ID > 0) // Global privilege
            {
                Feature feature = features.Add( pUsePlugin, true );

                foreach( System.Web.UI.WebControls.RepeaterItem ri in repeaterPlugins.Items )
                {
                    CheckBox checkBoxCategory = ( ri.FindControl("CheckBoxCategory") as CheckBox );
                    HiddenField hiddenFieldCategory = ( ri.FindControl("HiddenFieldCategoryValue") as HiddenField ) ;
                    int iCategoryID = 0;
                    if(!Int32.TryParse( hiddenFieldCategory.Value, out iCategoryID ))
                    {
                        string strMsg = String.Format( "Could not parse Privilege->ObjectID for Privilege: {0} from string value: {1}", pUsePlugin, hiddenFieldCategory.Value );
                        m_nlog.Error( strMsg );
                        throw new ArgumentException( strMsg );
                    }
                    IBORepresentation bor = m_roleMgr.GetPluginByID( iCategoryID );
                    if( bor.ID > 0 )
                    {
                        feature.AddObject( bor, checkBoxCategory.Checked );
                    }
                    // Plugin rows use the same RepeaterPrivileges layout as category rows, so
                    // m_GetCore reads them too.
                    m_GetCore( ri, features );
                }
            }
        }
    }
}

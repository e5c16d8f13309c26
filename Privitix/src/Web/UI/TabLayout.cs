/*
 * Holds an XML-serialized tab layout: a list of pages, each holding content that is either a
 * control, with a virtual path and argument, or a web page shown in an iframe. A layout can be
 * deep-copied, merged with another tab layout by page title, and filtered against the current
 * session's privileges. Filtering also creates any missing privileges and layout control records,
 * all inside one transaction.
 */
namespace Privitix.Web.UI {
	using System;
	using System.Xml.Serialization;
	using System.Web.UI;
	using System.Collections.Generic;

	using Privitix;
	using Privitix.Web.UI.Access;
	using Privitix.Directory;
	using Privitix.Directory.Security;

	[XmlRoot( "Layout" )]
	public class TabLayout : Layout
	{
		public List<Page> Pages = null;

		public class Page
		{
			public string Title = null;
			public string Description = null;

			[XmlArray( "Content" )]
			[XmlArrayItem( Type = typeof( Control ) )]
			[XmlArrayItem( Type = typeof( WebPage ) )]
			public List<ContentBase> Content = null;

			public Page()
			{ }

			/// <summary>
			/// Deep copy: each content item is copied through its virtual Copy, so Control and
			/// WebPage entries keep their subtype. A null Content list stays null.
			/// </summary>
			public Page( Page source )
			{
				this.Title = source.Title;
				this.Description = source.Description;

				if( source.Content != null )
					this.Content = source.Content.ConvertAll<ContentBase>( delegate(ContentBase c) { return c.Copy(); } );
			}

			public override string ToString()
			{
				return this.Title;
			}

			public class ContentBase
			{
				public string Title = null;
				public string Description = null;

				/// <summary>
				/// Serialized as the "default" attribute. Merge puts content marked this way at the
				/// front of the matching page.
				/// </summary>
				[XmlAttribute( "default" )]
				public bool Default = false;

				public ContentBase()
				{ }

				public ContentBase( ContentBase source )
				{
					this.Title = source.Title;
					this.Description = source.Description;
					this.Default = source.Default;
				}

				/// <summary>
				/// Subclasses override this so their copies keep the subclass's own fields; without
				/// an override, an item is copied as a plain ContentBase.
				/// </summary>
				public virtual ContentBase Copy()
				{
					return new ContentBase( this );
				}

				public override string ToString()
				{
					return this.Title;
				}
			}

			public class Control : ContentBase
			{
				/// <summary>
				/// The virtual path to the control, ex: "/gps/user/Controls/DataGrid.ascx"
				/// </summary>
				public string VirtualPath = null;

				public string Argument;

				public Control()
				{ }

				public Control( Control source )
					: base( source )
				{
					this.VirtualPath = source.VirtualPath;
					this.Argument = source.Argument;
				}

				public override ContentBase Copy()
				{
					return new Control( this );
				}
			}

			public class WebPage : ContentBase
			{
				public string URL;

				public WebPage()
				{ }

				public WebPage( WebPage source )
					: base( source )
				{
					this.URL = source.URL;
				}

				public override ContentBase Copy()
				{
					return new WebPage( this );
				}

				/// <summary>
				/// Builds a control that shows the WebPage in an iframe.
				/// </summary>
				/// <returns>The <see cref="System.Web.UI.Control"/> that shows the web page.</returns>
				public virtual System.Web.UI.Control RenderControl()
				{
					return new LiteralControl( "<iframe src=\"" + this.URL + "\" style=\"width:100%; min-height:650px; border:none\"></iframe>" );
				}
			}
		}

		public TabLayout()
		{ }

		public TabLayout( TabLayout source )
		{
			if( source.Pages != null )
				this.Pages = source.Pages.ConvertAll<Page>( delegate(Page p) { return new Page( p ); } );
		}

		/// <summary>
		/// Layouts of any other type are ignored. For each incoming page, its content goes into the
		/// first existing page with the same title, and unmatched pages are appended. Content
		/// objects and pages are added by reference, not copied.
		/// </summary>
		public override void Merge( ILayout layout )
		{
			if( layout is TabLayout ) {
				TabLayout other = (TabLayout)layout;
				foreach( Page otherPage in other.Pages ) {
					Boolean bMerged = false;
					foreach( Page tempPage in Pages ) {
						if( tempPage.Title == otherPage.Title ) {
							bMerged = true;

							foreach( Page.ContentBase content in otherPage.Content ) {

								// Google maps may be merged several times; only the last one is kept.
								if( otherPage.Title == "Maps" && content.Title == "Google" ) {
									// Removes the first existing item with this title before the
									// incoming one is added, so repeated merges leave only the
									// latest one.
									Page.ContentBase contentRemove = tempPage.Content.Find( delegate(Page.ContentBase _content) { return _content.Title == "Google"; } );
									if( contentRemove != null ) {
										tempPage.Content.Remove( contentRemove );
									}
								}

								bool defaultMarked = false;
								try {
									defaultMarked = content.Default;
								} catch {
								}

								// Default items go to index 0, so several defaults in one merge
								// end up in reverse order: merging defaults A and then B gives B,
								// A at the front.
								if( defaultMarked ) {
									tempPage.Content.Insert( 0, content );
								} else {
									tempPage.Content.Add( content );
								}
							}
							break;
						}
					}

					if( !bMerged ) {
						Pages.Add( otherPage );
					}
				}
			}
		}

		public void FilterByPageAccessPrivileges()
		{
			Boolean bSaveRoleTag = false;

			using( Privitix.DAO.AutoTransaction t = new Privitix.DAO.AutoTransaction() ) {
				RoleTagWriter rtw = new RoleTagWriter();
				// The "_Master" role tag receives every privilege and access restriction created
				// below.
				rtw.LoadByName( "_Master", Session.CurrentSession.ApplicationID );

				List<string> listAllowerNames = new List<string>();
				RoleTagReader r = new RoleTagReader();

				// Collects the names of role tags that auto-allow new items. Each is then loaded
				// as a writer so that new privileges and restrictions can be added to it as well.
				foreach( IBORepresentation rt in r.GetByApplication( Session.CurrentSession.ApplicationID ) ) {
					RoleTag roleTag = rt as RoleTag;
					if( roleTag.AutoAllowNewItems ) {
						listAllowerNames.Add( roleTag.Name );
					}
				}

				List<RoleTagWriter> listAllowers = new List<RoleTagWriter>();
				listAllowerNames.ForEach( delegate(string strAllowerName) {
					RoleTagWriter r2 = new RoleTagWriter();
					r2.LoadByName( strAllowerName, Session.CurrentSession.ApplicationID );
					listAllowers.Add( r2 );
				} );

				List<KeyValuePair<Privilege, Boolean>> listPairsPrivilegeNovelty = new List<KeyValuePair<Privilege, Boolean>>();
				// Builds a list parallel to Pages that pairs each page's privilege with whether it
				// was just created. An ID of 0 or less means no privilege exists under the page
				// title, so one is saved and granted to "_Master" and to the auto-allow role tags.
				for( int ixPages = 0; ixPages < Pages.Count; ixPages++ ) {
					String strPrivilegeName = Pages[ixPages].Title;
					PrivilegeManager pm = new PrivilegeManager();
					Privilege privilege = pm.GetPrivilege( strPrivilegeName );
					Boolean bNovelty = ( privilege.ID <= 0 );
					if( bNovelty ) {
						privilege = pm.Save( new Privilege( strPrivilegeName, Pages[ixPages].Description, "Pages", true, new string[] { "_Administrator" }, typeof( LayoutControlReader ), PrivilegeKind.Allow, false )
							, Session.CurrentSession.Application.GetType().FullName );
						rtw.AddPrivilege( privilege );
						listAllowers.ForEach( delegate(RoleTagWriter x) {
							x.AddPrivilege( privilege );
						} );
						bSaveRoleTag = true;
					}
					listPairsPrivilegeNovelty.Add( new KeyValuePair<Privilege, Boolean>( privilege, bNovelty ) );
				}

				Boolean bAutoAllowNewItems = false;
				RoleManager rm = new RoleManager( Session.CurrentSession.ApplicationID, Session.CurrentSession.Application.GetType().FullName );
				// True when any role of the current user auto-allows new items. Such users skip
				// the checks for pages and content created during this call.
				foreach( RoleTag rt in rm.GetRolesByUser( Session.CurrentSession.UserID ) ) {
					if( rt.AutoAllowNewItems ) {
						bAutoAllowNewItems = true;
						break;
					}
				}

				// Check layout access privilege for each tab page, removing tab page that current user has no access
				for( int ixPages = 0; ixPages < Pages.Count; ) {

					try {
						// The page check is skipped only when the user auto-allows new items and
						// this page's privilege was just created.
						if( !bAutoAllowNewItems || !listPairsPrivilegeNovelty[ ixPages ].Value ) {
							Session.CurrentSession.AssertApplicationPrivileges( new string[] { listPairsPrivilegeNovelty[ ixPages ].Key.Name } );
						}
						// Each item is loaded or created as a layout control record. On
						// AuthorizationException the item is removed and the same index is checked
						// again, because the next item shifts into it.
						for( int ixContent = 0; ixContent < Pages[ ixPages ].Content.Count; ) {

							try {
								Boolean bNovelty;
								LayoutControlBag lcb = new LayoutControlWriter().LoadOrCreate( Pages[ ixPages ].Content[ ixContent ], listPairsPrivilegeNovelty[ ixPages ].Key.ID, out bNovelty );
								if( bNovelty ) {
									// A new record becomes an access restriction on "_Master" and
									// on each auto-allow role tag that already holds the page's
									// privilege.
									rtw.AddAccessRestriction( listPairsPrivilegeNovelty[ ixPages ].Key, lcb );
									listAllowers.ForEach( delegate(RoleTagWriter rtw1) {
										if( rtw1.Privileges.Contains( listPairsPrivilegeNovelty[ ixPages ].Key ) ) {
											rtw1.AddAccessRestriction( listPairsPrivilegeNovelty[ ixPages ].Key, lcb );
										}
									} );
									bSaveRoleTag = true;
								}
								// As with pages, the privilege check for this record's ID is
								// skipped only for new content seen by an auto-allow user.
								if( !bNovelty || !bAutoAllowNewItems ) {
									Session.CurrentSession.AssertApplicationPrivilege( listPairsPrivilegeNovelty[ ixPages ].Key.Name, lcb.ID );
								}

								++ixContent;

							} catch( AuthorizationException ) {
								// No access to current control, remove if from current tab page
								Pages[ ixPages ].Content.RemoveAt( ixContent );
							}
						}

						// If current tab page got no controls the remove the hole tab page
						if( Pages[ ixPages ].Content.Count <= 0 ) {
							// A page left with no content is removed, even if the page itself was
							// allowed.
							Pages.RemoveAt( ixPages );
							listPairsPrivilegeNovelty.RemoveAt( ixPages );
						} else {
							++ixPages;
						}

					} catch( AuthorizationException ) {
						// No access to current tab page, remove it
						Pages.RemoveAt( ixPages );
						listPairsPrivilegeNovelty.RemoveAt( ixPages );
					}
				}
				// Role tags are written only if something new was added to them. Commit is reached
				// only when no other exception has escaped the loop.
				if( bSaveRoleTag ) {
					rtw.Update();
					listAllowers.ForEach( delegate(RoleTagWriter x) {
						x.Update();
					} );
				}

				t.Commit();
			}
		}
	}
}

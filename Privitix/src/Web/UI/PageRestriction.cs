namespace Privitix.Web.UI {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Net;
	using System.Xml;
	using NLog;
	using Privitix.Threading;

	/// <summary>
	/// Provides an interface were <see cref="TabLayout.Page"/> and <see cref="TabLayout.Page.ContentBase"/> are restricted by invoking <see cref="Apply(TabLayout, string)"/>.
	/// The settings are read from a static XML configuration file, by default PageRestriction.config in the application's base directory.
	/// An example configuration that restricts the sample pages can be found below
	/// <![CDATA[
	/// <?xml version="1.0"?>
	/// <PageRestriction>
	///		<TrustedIP>10.10.21.1</TrustedIP>
	///		<TrustedIP>203.0.113.11</TrustedIP>
	///		<Page title="Settings" content="Pages" />
	///		<Page title="Billing" />
	///		<Page title="Assistance" content="Help" />
	/// </PageRestriction>
	/// ]]>
	/// </summary>
	public static class PageRestriction {
		/// <summary>
		/// The settings are parsed once and cached for the process until Reset is called. All
		/// access goes through m_lock.
		/// </summary>
		static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		static readonly object m_lock = new object();
		static PageRestrictionSettings m_settings = null;

		private class PageRestrictionSettings {
			/// <summary>
			/// Used when the file is missing or fails to load: it trusts no address and restricts
			/// nothing.
			/// </summary>
			public static readonly PageRestrictionSettings Empty = new PageRestrictionSettings();

			private readonly List<IPAddress> m_trustedIPs = new List<IPAddress>();
			private readonly Dictionary<string, List<string>> m_contentRestriction = new Dictionary<string, List<string>>();
			private readonly List<string> m_pageRestriction = new List<string>();

			private PageRestrictionSettings() {
			}

			public PageRestrictionSettings( string settingsXmlPath ) {
				XmlDocument doc = new XmlDocument();
				// No external resolver is used, so the XML cannot pull in outside entities or
				// DTDs.
				doc.XmlResolver = null;
				doc.Load( settingsXmlPath );

				foreach( XmlNode trustedIPNode in doc.SelectNodes( "/PageRestriction/TrustedIP" ) ) {
					IPAddress ip;
					// Unparsable addresses are logged and skipped; the remaining entries still
					// load.
					if( IPAddress.TryParse( trustedIPNode.InnerText, out ip ) )
						this.m_trustedIPs.Add( ip );
					else
						PageRestriction.m_nlog.Error( "Cannot parse ip: " + trustedIPNode.InnerText );
				}
				foreach( XmlNode pageNode in doc.SelectNodes( "/PageRestriction/Page" ) ) {
					XmlAttribute titleAtt = pageNode.Attributes[ "title" ];
					if( titleAtt != null ) {
						string page = titleAtt.Value;
						XmlAttribute contentAtt = pageNode.Attributes[ "content" ];
						// A content attribute restricts only that item within the page. Without
						// it, the whole page is restricted. Entries with no title are ignored.
						if( contentAtt != null ) {
							List<string> contentTitles;
							if( !this.m_contentRestriction.TryGetValue( page, out contentTitles ) ) {
								contentTitles = new List<string>();
								this.m_contentRestriction.Add( page, contentTitles );
							}
							contentTitles.Add( contentAtt.Value );
						} else {
							this.m_pageRestriction.Add( page );
						}
					}
				}
			}

			public bool IsTrusted( IPAddress ip ) {
				return this.m_trustedIPs.Contains( ip );
			}

			public bool IsFullyRestricted( TabLayout.Page page ) {
				return this.m_pageRestriction.Contains( page.Title );
			}

			public bool IsRestricted( TabLayout.Page page, TabLayout.Page.ContentBase content ) {
				List<string> contentTitles;
				if( this.m_contentRestriction.TryGetValue( page.Title, out contentTitles ) ) {
					// Matching is exact and case-sensitive on both the page title and the content
					// title.
					return contentTitles.Contains( content.Title );
				}
				return false;
			}
		}

		/// <summary>
		/// Read setting from a file named "PageRestriction.config" in the same directory as the application.
		/// </summary>
		/// <param name="currentLayout"></param>
		/// <param name="strClientIP"></param>
		public static void Apply( TabLayout currentLayout, string strClientIP ) {
			Apply( currentLayout, strClientIP, Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "PageRestriction.config" ) );
		}

		/// <summary>
		/// Given a <paramref name="strClientIP"/> and a <paramref name="currentLayout"/> will remove any page or control restricted partially or fully by the <paramref name="settingsXmlPath"/> file.
		/// </summary>
		/// <param name="currentLayout"></param>
		/// <param name="strClientIP"></param>
		/// <param name="settingsXmlPath"></param>
		public static void Apply( TabLayout currentLayout, string strClientIP, string settingsXmlPath ) {
			// The path is used only on the first load; later calls return the cached settings
			// whatever path they pass.
			PageRestrictionSettings settings = PageRestriction.GetSettings( settingsXmlPath );

			IPAddress ip;
			// A client address that is missing or unparsable gets no exemption, so every
			// restriction applies.
			if( String.IsNullOrEmpty( strClientIP ) || !IPAddress.TryParse( strClientIP, out ip ) ) {
				m_nlog.Error( "Could not parse ip address: " + strClientIP );
			} else {

				// Loopback and trusted addresses see the layout unrestricted.
				if( IPAddress.IsLoopback( ip ) )
					return;
				if( settings.IsTrusted( ip ) )
					return;
			}

			currentLayout.Pages.RemoveAll( delegate(TabLayout.Page page) { return settings.IsFullyRestricted( page ); } );

			foreach( TabLayout.Page page in currentLayout.Pages ) {
				// Pages left with no content after this are kept.
				page.Content.RemoveAll( delegate(TabLayout.Page.ContentBase content) { return settings.IsRestricted( page, content ); } );
			}
		}

		public static void Reset()
		{
			using( TimedLock.Lock( m_lock ) ) {
				m_settings = null;
			}
		}

		private static PageRestrictionSettings GetSettings( string settingsXmlPath ) {
			using( TimedLock.Lock( m_lock ) ) {
				if( m_settings != null )
					return m_settings;

				// The empty settings are cached before loading, so a failed load is not retried
				// until Reset.
				m_settings = PageRestrictionSettings.Empty;
				try {
					if( File.Exists( settingsXmlPath ) )
						m_settings = new PageRestrictionSettings( settingsXmlPath );
				} catch( Exception e ) {
					m_nlog.ErrorException( "Failed to load SiteAdmin page restriction settings.", e );
				}
				return m_settings;
			}
		}
	}
}

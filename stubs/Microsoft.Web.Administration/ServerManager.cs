// Stand-in for Microsoft.Web.Administration, the IIS 7+ configuration API that ships with IIS (no package serves
// it). Written for this project from its callers (023 Privitix.Sys.IIS7, 104 FrameworkActivatorCmd): only the
// members they use. Like the real ServerManager it reads and writes the IIS configuration file
// %windir%\system32\inetsrv\config\applicationHost.config (sites, applications, virtual directories, bindings,
// application pools) and a site's web.config (GetWebConfiguration); CommitChanges saves them, applicationHost.config
// as IIS does only when this ServerManager changed it (so it keeps what another committed meanwhile). It has no IIS
// runtime to talk to: Site.Start/Stop set the site's serverAutoStart flag in the file. Where the file does not
// exist (no IIS, e.g. under Mono on Linux) the first access throws FileNotFoundException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Xml;

namespace Microsoft.Web.Administration
{
	public enum ProcessModelIdentityType
	{
		LocalSystem = 0,
		LocalService = 1,
		NetworkService = 2,
		SpecificUser = 3,
		ApplicationPoolIdentity = 4
	}

	/// <summary>
	/// Entry point: the configuration of the local IIS.
	/// </summary>
	public sealed class ServerManager : IDisposable
	{
		private readonly string m_strApplicationHostConfigPath;
		private XmlDocument m_docApplicationHost;
		private bool m_bApplicationHostChanged;
		private readonly Dictionary<string, XmlDocument> m_dicWebConfigs = new Dictionary<string, XmlDocument>(StringComparer.InvariantCultureIgnoreCase);

		public ServerManager()
			: this(Environment.ExpandEnvironmentVariables(@"%windir%\system32\inetsrv\config\applicationHost.config"))
		{
		}

		/// <summary>
		/// The configuration of the IIS whose applicationHost.config is at this path.
		/// </summary>
		public ServerManager(string applicationHostConfigurationPath)
		{
			m_strApplicationHostConfigPath = applicationHostConfigurationPath;
		}

		/// <summary>
		/// Only the local server ("localhost", ".", or this machine's name) can be opened.
		/// </summary>
		public static ServerManager OpenRemote(string serverName)
		{
			if (string.Compare(serverName, "localhost", true) != 0 && serverName != "." &&
				string.Compare(serverName, Environment.MachineName, true) != 0)
			{
				throw new NotSupportedException("Only the local server's configuration can be opened: " + serverName);
			}
			return new ServerManager();
		}

		internal XmlDocument ApplicationHost
		{
			get
			{
				if (m_docApplicationHost == null)
				{
					if (!File.Exists(m_strApplicationHostConfigPath))
						throw new FileNotFoundException("The IIS configuration file does not exist", m_strApplicationHostConfigPath);
					XmlDocument doc = new XmlDocument();
					doc.PreserveWhitespace = true;
					doc.Load(m_strApplicationHostConfigPath);
					XmlNodeChangedEventHandler changed = delegate { m_bApplicationHostChanged = true; };
					doc.NodeInserted += changed;
					doc.NodeRemoved += changed;
					doc.NodeChanged += changed;
					m_docApplicationHost = doc;
				}
				return m_docApplicationHost;
			}
		}

		internal XmlElement GetApplicationHostElement(string strPath)
		{
			return ConfigurationElement.GetOrCreatePath(ApplicationHost, "system.applicationHost/" + strPath);
		}

		public SiteCollection Sites
		{
			get { return new SiteCollection(this, GetApplicationHostElement("sites")); }
		}

		public ApplicationPoolCollection ApplicationPools
		{
			get { return new ApplicationPoolCollection(GetApplicationHostElement("applicationPools")); }
		}

		/// <summary>
		/// The web.config in the root folder of the site's root application (created when saved).
		/// </summary>
		public Configuration GetWebConfiguration(string siteName)
		{
			Site site = Sites[siteName];
			if (site == null)
				throw new ArgumentException("Site not found: " + siteName, "siteName");
			string strRoot = Environment.ExpandEnvironmentVariables(site.Applications["/"].VirtualDirectories["/"].PhysicalPath);
			string strFile = Path.Combine(strRoot, "web.config");

			XmlDocument doc;
			if (!m_dicWebConfigs.TryGetValue(strFile, out doc))
			{
				doc = new XmlDocument();
				doc.PreserveWhitespace = true;
				if (File.Exists(strFile))
					doc.Load(strFile);
				else
					doc.AppendChild(doc.CreateElement("configuration"));
				m_dicWebConfigs[strFile] = doc;
			}
			return new Configuration(doc);
		}

		/// <summary>
		/// Saves applicationHost.config when it was changed and every web.config opened through GetWebConfiguration.
		/// </summary>
		public void CommitChanges()
		{
			if (m_docApplicationHost != null && m_bApplicationHostChanged)
				m_docApplicationHost.Save(m_strApplicationHostConfigPath);
			m_bApplicationHostChanged = false;
			foreach (KeyValuePair<string, XmlDocument> kv in m_dicWebConfigs)
				kv.Value.Save(kv.Key);
		}

		public void Dispose()
		{
			m_docApplicationHost = null;
			m_dicWebConfigs.Clear();
		}

		internal static string GetAttribute(XmlElement el, string strName)
		{
			return el.HasAttribute(strName) ? el.GetAttribute(strName) : null;
		}

		internal static string FormatValue(object value)
		{
			if (value is bool)
				return ((bool)value) ? "true" : "false";
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}

	/// <summary>
	/// Base of the element collections below: the child elements of one name under a parent element.
	/// </summary>
	public abstract class ElementListBase<T> : IEnumerable<T>
	{
		protected readonly XmlElement m_elParent;
		private readonly string m_strChildName;

		protected ElementListBase(XmlElement elParent, string strChildName)
		{
			m_elParent = elParent;
			m_strChildName = strChildName;
		}

		protected abstract T Wrap(XmlElement el);

		protected IEnumerable<XmlElement> Elements
		{
			get
			{
				foreach (XmlNode node in m_elParent.ChildNodes)
				{
					XmlElement el = node as XmlElement;
					if (el != null && el.LocalName == m_strChildName)
						yield return el;
				}
			}
		}

		protected T FindBy(string strAttribute, string strValue)
		{
			foreach (XmlElement el in Elements)
			{
				if (string.Compare(ServerManager.GetAttribute(el, strAttribute), strValue, true) == 0)
					return Wrap(el);
			}
			return default(T);
		}

		protected XmlElement AppendNew()
		{
			XmlElement el = m_elParent.OwnerDocument.CreateElement(m_strChildName);
			m_elParent.AppendChild(el);
			return el;
		}

		protected void RemoveElement(XmlElement el)
		{
			if (el != null && el.ParentNode == m_elParent)
				m_elParent.RemoveChild(el);
		}

		public int Count
		{
			get
			{
				int i = 0;
				foreach (XmlElement el in Elements)
					i++;
				return i;
			}
		}

		public T this[int index]
		{
			get
			{
				int i = 0;
				foreach (XmlElement el in Elements)
				{
					if (i++ == index)
						return Wrap(el);
				}
				throw new ArgumentOutOfRangeException("index");
			}
		}

		public IEnumerator<T> GetEnumerator()
		{
			foreach (XmlElement el in new List<XmlElement>(Elements))
				yield return Wrap(el);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public sealed class SiteCollection : ElementListBase<Site>
	{
		private readonly ServerManager m_serverManager;

		internal SiteCollection(ServerManager serverManager, XmlElement elSites)
			: base(elSites, "site")
		{
			m_serverManager = serverManager;
		}

		protected override Site Wrap(XmlElement el)
		{
			return new Site(el);
		}

		/// <summary>
		/// The site of this name, or null.
		/// </summary>
		public Site this[string name]
		{
			get { return FindBy("name", name); }
		}
	}

	public sealed class Site
	{
		private readonly XmlElement m_el;

		internal Site(XmlElement el)
		{
			m_el = el;
		}

		public string Name
		{
			get { return ServerManager.GetAttribute(m_el, "name"); }
		}

		public long Id
		{
			get
			{
				string str = ServerManager.GetAttribute(m_el, "id");
				return str == null ? 0 : long.Parse(str, CultureInfo.InvariantCulture);
			}
		}

		public ApplicationCollection Applications
		{
			get { return new ApplicationCollection(m_el); }
		}

		public BindingCollection Bindings
		{
			get { return new BindingCollection(ConfigurationElement.GetOrCreatePath(m_el, "bindings")); }
		}

		/// <summary>
		/// Sets the site to start with the server (serverAutoStart); no IIS runtime is contacted.
		/// </summary>
		public void Start()
		{
			m_el.SetAttribute("serverAutoStart", "true");
		}

		/// <summary>
		/// Sets the site not to start with the server (serverAutoStart); no IIS runtime is contacted.
		/// </summary>
		public void Stop()
		{
			m_el.SetAttribute("serverAutoStart", "false");
		}
	}

	public sealed class ApplicationCollection : ElementListBase<Application>
	{
		internal ApplicationCollection(XmlElement elSite)
			: base(elSite, "application")
		{
		}

		protected override Application Wrap(XmlElement el)
		{
			return new Application(el);
		}

		/// <summary>
		/// The application at this path (e.g. "/" or "/App"), or null.
		/// </summary>
		public Application this[string path]
		{
			get { return FindBy("path", path); }
		}

		/// <summary>
		/// Adds an application with its root virtual directory.
		/// </summary>
		public Application Add(string path, string physicalPath)
		{
			if (this[path] != null)
				throw new ArgumentException("An application with this path already exists: " + path, "path");
			XmlElement el = AppendNew();
			el.SetAttribute("path", path);
			Application app = new Application(el);
			app.VirtualDirectories.Add("/", physicalPath);
			return app;
		}

		public void Remove(Application element)
		{
			RemoveElement(element.Element);
		}
	}

	public sealed class Application
	{
		private readonly XmlElement m_el;

		internal Application(XmlElement el)
		{
			m_el = el;
		}

		internal XmlElement Element
		{
			get { return m_el; }
		}

		public string Path
		{
			get { return ServerManager.GetAttribute(m_el, "path"); }
		}

		public string ApplicationPoolName
		{
			get { return ServerManager.GetAttribute(m_el, "applicationPool"); }
			set { m_el.SetAttribute("applicationPool", value); }
		}

		public VirtualDirectoryCollection VirtualDirectories
		{
			get { return new VirtualDirectoryCollection(m_el); }
		}
	}

	public sealed class VirtualDirectoryCollection : ElementListBase<VirtualDirectory>
	{
		internal VirtualDirectoryCollection(XmlElement elApplication)
			: base(elApplication, "virtualDirectory")
		{
		}

		protected override VirtualDirectory Wrap(XmlElement el)
		{
			return new VirtualDirectory(el);
		}

		/// <summary>
		/// The virtual directory at this path within the application, or null.
		/// </summary>
		public VirtualDirectory this[string path]
		{
			get { return FindBy("path", path); }
		}

		public VirtualDirectory Add(string path, string physicalPath)
		{
			if (this[path] != null)
				throw new ArgumentException("A virtual directory with this path already exists: " + path, "path");
			XmlElement el = AppendNew();
			el.SetAttribute("path", path);
			el.SetAttribute("physicalPath", physicalPath);
			return new VirtualDirectory(el);
		}

		public void Remove(VirtualDirectory element)
		{
			RemoveElement(element.Element);
		}
	}

	public sealed class VirtualDirectory
	{
		private readonly XmlElement m_el;

		internal VirtualDirectory(XmlElement el)
		{
			m_el = el;
		}

		internal XmlElement Element
		{
			get { return m_el; }
		}

		public string Path
		{
			get { return ServerManager.GetAttribute(m_el, "path"); }
		}

		public string PhysicalPath
		{
			get { return ServerManager.GetAttribute(m_el, "physicalPath"); }
			set { m_el.SetAttribute("physicalPath", value); }
		}
	}

	public sealed class BindingCollection : ElementListBase<Binding>
	{
		internal BindingCollection(XmlElement elBindings)
			: base(elBindings, "binding")
		{
		}

		protected override Binding Wrap(XmlElement el)
		{
			return new Binding(el);
		}
	}

	/// <summary>
	/// A site binding: protocol and "address:port:host" binding information.
	/// </summary>
	public sealed class Binding
	{
		private readonly XmlElement m_el;

		internal Binding(XmlElement el)
		{
			m_el = el;
		}

		public string Protocol
		{
			get { return ServerManager.GetAttribute(m_el, "protocol"); }
		}

		public string BindingInformation
		{
			get { return ServerManager.GetAttribute(m_el, "bindingInformation") ?? ""; }
		}

		private string[] m_Parts
		{
			get
			{
				// The address may be an IPv6 literal in brackets, so the port and host are taken from the end.
				string str = BindingInformation;
				int iHost = str.LastIndexOf(':');
				int iPort = iHost > 0 ? str.LastIndexOf(':', iHost - 1) : -1;
				if (iHost < 0 || iPort < 0)
					throw new FormatException("Invalid binding information: " + str);
				return new string[] { str.Substring(0, iPort), str.Substring(iPort + 1, iHost - iPort - 1), str.Substring(iHost + 1) };
			}
		}

		public string Host
		{
			get { return m_Parts[2]; }
		}

		public IPEndPoint EndPoint
		{
			get
			{
				string[] arrParts = m_Parts;
				IPAddress address = (arrParts[0] == "*" || arrParts[0] == "") ? IPAddress.Any : IPAddress.Parse(arrParts[0].Trim('[', ']'));
				return new IPEndPoint(address, int.Parse(arrParts[1], CultureInfo.InvariantCulture));
			}
		}
	}

	public sealed class ApplicationPoolCollection : ElementListBase<ApplicationPool>
	{
		internal ApplicationPoolCollection(XmlElement elPools)
			: base(elPools, "add")
		{
		}

		protected override ApplicationPool Wrap(XmlElement el)
		{
			return new ApplicationPool(el);
		}

		/// <summary>
		/// The pool of this name, or null.
		/// </summary>
		public ApplicationPool this[string name]
		{
			get { return FindBy("name", name); }
		}

		public ApplicationPool Add(string name)
		{
			if (this[name] != null)
				throw new ArgumentException("An application pool with this name already exists: " + name, "name");
			XmlElement el = AppendNew();
			el.SetAttribute("name", name);
			return new ApplicationPool(el);
		}

		public void Remove(ApplicationPool element)
		{
			RemoveElement(element.Element);
		}
	}

	public sealed class ApplicationPool
	{
		private readonly XmlElement m_el;

		internal ApplicationPool(XmlElement el)
		{
			m_el = el;
		}

		internal XmlElement Element
		{
			get { return m_el; }
		}

		public string Name
		{
			get { return ServerManager.GetAttribute(m_el, "name"); }
		}

		/// <summary>
		/// "v2.0", "v4.0" or "" (no managed code); IIS's default is "v4.0".
		/// </summary>
		public string ManagedRuntimeVersion
		{
			get { return ServerManager.GetAttribute(m_el, "managedRuntimeVersion") ?? "v4.0"; }
			set { m_el.SetAttribute("managedRuntimeVersion", value); }
		}

		public bool Enable32BitAppOnWin64
		{
			get { return string.Compare(ServerManager.GetAttribute(m_el, "enable32BitAppOnWin64"), "true", true) == 0; }
			set { m_el.SetAttribute("enable32BitAppOnWin64", ServerManager.FormatValue(value)); }
		}

		public ApplicationPoolProcessModel ProcessModel
		{
			get { return new ApplicationPoolProcessModel(ConfigurationElement.GetOrCreatePath(m_el, "processModel")); }
		}
	}

	public sealed class ApplicationPoolProcessModel
	{
		private readonly XmlElement m_el;

		internal ApplicationPoolProcessModel(XmlElement el)
		{
			m_el = el;
		}

		/// <summary>
		/// IIS's default is ApplicationPoolIdentity.
		/// </summary>
		public ProcessModelIdentityType IdentityType
		{
			get
			{
				string str = ServerManager.GetAttribute(m_el, "identityType");
				return str == null ? ProcessModelIdentityType.ApplicationPoolIdentity : (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), str, true);
			}
			set { m_el.SetAttribute("identityType", value.ToString()); }
		}

		public string UserName
		{
			get { return ServerManager.GetAttribute(m_el, "userName") ?? ""; }
			set { m_el.SetAttribute("userName", value); }
		}

		public string Password
		{
			get { return ServerManager.GetAttribute(m_el, "password") ?? ""; }
			set { m_el.SetAttribute("password", value); }
		}
	}

	/// <summary>
	/// One configuration file (a site's web.config).
	/// </summary>
	public sealed class Configuration
	{
		private readonly XmlDocument m_doc;

		internal Configuration(XmlDocument doc)
		{
			m_doc = doc;
		}

		/// <summary>
		/// The section at this path (e.g. "system.webServer/staticContent"), created when missing.
		/// </summary>
		public ConfigurationSection GetSection(string sectionPath)
		{
			return new ConfigurationSection(ConfigurationElement.GetOrCreatePath(m_doc, sectionPath));
		}
	}

	/// <summary>
	/// A configuration element: its attributes through the indexer.
	/// </summary>
	public class ConfigurationElement
	{
		internal readonly XmlElement m_el;

		internal ConfigurationElement(XmlElement el)
		{
			m_el = el;
		}

		public object this[string attributeName]
		{
			get { return ServerManager.GetAttribute(m_el, attributeName); }
			set { m_el.SetAttribute(attributeName, ServerManager.FormatValue(value)); }
		}

		/// <summary>
		/// The element at the '/'-separated path below the document's configuration element, created
		/// when missing.
		/// </summary>
		internal static XmlElement GetOrCreatePath(XmlDocument doc, string strPath)
		{
			XmlElement elRoot = doc.DocumentElement;
			if (elRoot == null)
			{
				elRoot = doc.CreateElement("configuration");
				doc.AppendChild(elRoot);
			}
			return GetOrCreatePath(elRoot, strPath);
		}

		internal static XmlElement GetOrCreatePath(XmlElement elParent, string strPath)
		{
			XmlElement elCurrent = elParent;
			foreach (string strName in strPath.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
			{
				XmlElement elChild = null;
				foreach (XmlNode node in elCurrent.ChildNodes)
				{
					if (node is XmlElement && node.LocalName == strName)
					{
						elChild = (XmlElement)node;
						break;
					}
				}
				if (elChild == null)
				{
					elChild = elCurrent.OwnerDocument.CreateElement(strName);
					elCurrent.AppendChild(elChild);
				}
				elCurrent = elChild;
			}
			return elCurrent;
		}
	}

	public sealed class ConfigurationSection : ConfigurationElement
	{
		internal ConfigurationSection(XmlElement el)
			: base(el)
		{
		}

		/// <summary>
		/// The section's own collection (its child elements).
		/// </summary>
		public ConfigurationElementCollection GetCollection()
		{
			return new ConfigurationElementCollection(m_el);
		}

		/// <summary>
		/// The collection in the child element of this name, created when missing.
		/// </summary>
		public ConfigurationElementCollection GetCollection(string collectionName)
		{
			return new ConfigurationElementCollection(GetOrCreatePath(m_el, collectionName));
		}
	}

	public sealed class ConfigurationElementCollection : ConfigurationElement
	{
		internal ConfigurationElementCollection(XmlElement el)
			: base(el)
		{
		}

		/// <summary>
		/// A new element of this name, not yet in the collection.
		/// </summary>
		public ConfigurationElement CreateElement(string elementTagName)
		{
			return new ConfigurationElement(m_el.OwnerDocument.CreateElement(elementTagName));
		}

		public ConfigurationElement Add(ConfigurationElement element)
		{
			m_AssertNotDuplicate(element);
			m_el.AppendChild(element.m_el);
			return element;
		}

		public ConfigurationElement AddAt(int index, ConfigurationElement element)
		{
			m_AssertNotDuplicate(element);
			int i = 0;
			foreach (XmlNode node in m_el.ChildNodes)
			{
				if (node is XmlElement && i++ == index)
				{
					m_el.InsertBefore(element.m_el, node);
					return element;
				}
			}
			m_el.AppendChild(element.m_el);
			return element;
		}

		/// <summary>
		/// An entry is a duplicate when an element of the same name has the same value of its first
		/// attribute (the collection key, e.g. fileExtension of mimeMap, value of a default document).
		/// </summary>
		private void m_AssertNotDuplicate(ConfigurationElement element)
		{
			if (element.m_el.Attributes.Count == 0)
				return;
			XmlAttribute key = element.m_el.Attributes[0];
			foreach (XmlNode node in m_el.ChildNodes)
			{
				XmlElement el = node as XmlElement;
				if (el != null && el.LocalName == element.m_el.LocalName &&
					string.Compare(ServerManager.GetAttribute(el, key.Name), key.Value, true) == 0)
				{
					throw new InvalidOperationException(string.Format("Cannot add duplicate collection entry of type '{0}' with {1} '{2}'", el.LocalName, key.Name, key.Value));
				}
			}
		}
	}
}

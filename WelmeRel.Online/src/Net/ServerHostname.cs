using System.Net;
using System.Net.Sockets;

using Privitix.DAO;
using Privitix.Directory;

using WelmeRel.Online.Directory;
using System.Collections.Generic;

namespace WelmeRel.Online.Net
{
	public abstract class ServerHostname
	{
        public static string GetServerHostname()
        {
            SiteSettings siteSettings = new SiteSettings();
            siteSettings.LoadByNamespace(Settings.WelmeRelServerNamespace);
            // A configured host name always takes precedence. The lookups below run only when it
            // is empty.
            string hostname = siteSettings.GetValue("ServerHostname", typeof(string)) as string;

            if (string.IsNullOrEmpty(hostname))
            {
                try
                {
                    //use cloud service ot find out external ip-adress - this will always get the real external ipadress that are also dns-visible
                    ConnectionTestWebRequest client = new ConnectionTestWebRequest();
                    hostname = client.GetIP();
                }
                catch
                {
                    try
                    {
                        //if cloud doesnt work then we try to get one of the local ips 
                        IPAddress[] ips = Dns.GetHostAddresses(Dns.GetHostName());
                        List<IPAddress> filteredIPs = new List<IPAddress>(ips);
                        // Loopback addresses are dropped. The first address left is used, in
                        // whatever order DNS returned them.
                        filteredIPs.RemoveAll(ip => IPAddress.IsLoopback(ip));
                        List<string> filteredIpList = filteredIPs.ConvertAll<string>(ip => ip.ToString());
                        if (filteredIpList.Count > 0)
                        {
                            hostname = filteredIpList[0];
                        }
                    }
                    catch
                    {
                        // This is returned when even the local DNS lookup throws.
                        hostname = "Unknown";
                    }
                }
            }


            return hostname;
        }
	}
}

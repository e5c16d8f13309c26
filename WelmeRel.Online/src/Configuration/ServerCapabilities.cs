/*
 * Reads server endpoint settings from appSettings, falling back to fixed defaults when a key is
 * missing, empty or not an integer.
 */
using System.Configuration;
using System.Xml.Serialization;

namespace WelmeRel.Online.Configuration
{
	public static class ServerCapabilities
	{
        private static int m_getInt(string propertyName, int defaultValue)
        {
            string propertyVal = ConfigurationManager.AppSettings[propertyName];
            int port = defaultValue;
            // TryParse leaves port at 0 on failure, so the default is assigned again; for example
            // 'abc' yields defaultValue.
            if (!int.TryParse(propertyVal, out port))
                port = defaultValue;
            return port;
        }

        private static int m_getInt(string propertyName)
        {
            return m_getInt(propertyName, -1);
        }

		public static string ServiceAddress()
		{
			string serviceAddress = ConfigurationManager.AppSettings["ServiceAddress"];
			if (string.IsNullOrEmpty(serviceAddress))
				serviceAddress = ConfigurationManager.AppSettings["ServerAddress"];
			if (string.IsNullOrEmpty(serviceAddress))
				serviceAddress = "localhost";
			return serviceAddress;
		}

		public static int NmeaPort()
		{
			int defVal = 30175;
			// Only a positive setting replaces 30175: '8080' gives 8080, while '0', '-1' or a
			// missing key give 30175.
			if (m_getInt("NmeaPort") > 0)
				defVal = m_getInt("NmeaPort");
			return defVal;
		}

        public static int UdpNmeaPort()
        {
            int defVal = 30175;
            if (m_getInt("UdpNmeaPort") > 0)
                defVal = m_getInt("UdpNmeaPort");
            return defVal;
        }

        public static int TcpNmeaPort()
        {
            int defVal = 30175;
            // Reads the same NmeaPort key as NmeaPort, so both methods return the same value.
            if (m_getInt("NmeaPort") > 0)
                defVal = m_getInt("NmeaPort");
            return defVal;
        }

		public static bool HasNmeaService()
		{
			return ServiceAddress() != null && 
				(NmeaPort() != -1 || 
				UdpNmeaPort() != -1);
		}
	}
}

/*
 * Abstract base for GPRS-settings commands. Each property reads a named parameter through
 * ConfigCmd.GetParameter, so FRVAL values received with the command take precedence over the
 * device's stored values. Installing the type marks its command record as special.
 */
using WelmeRel.Online.Command.DAO;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Text;
using System.Net;

namespace WelmeRel.Online.Command.Outgoing {
    /// <summary>
    /// Base class for implementing a unit specific _GprsSettingsExe.
    /// </summary>
    public abstract class GprsSettingsCmdExe : ConfigCmd {
        public MSISDN DevicePhoneNumber {
            get {
                var tmp = GetParameter("DevicePhoneNumber");
                return MSISDN.Parse(tmp != null ? tmp.Value : null);
            }
        }

        public string GprsApn {
            get {
                var tmp = GetParameter("GprsApn");
                return tmp != null ? tmp.Value : null;
            }
        }

        public string GprsUsername {
            get {
                var tmp = GetParameter("GprsUsername");
                return tmp != null ? tmp.Value : null;
            }
        }

        public string GprsPassword {
            get {
                var tmp = GetParameter("GprsPassword");
                return tmp != null ? tmp.Value : null;
            }
        }

        public string ProtocolHostname {
            get {
                var tmp = GetParameter("ProtocolHostname");
                return tmp != null ? tmp.Value : null;
            }
        }

        /// <summary>
        /// Unlike the string properties, this one throws when the parameter is missing or
        /// malformed, because IPAddress.Parse rejects null and bad text.
        /// </summary>
        public IPAddress ProtocolIPAddress {
            get {
                var tmp = GetParameter("ProtocolIPAddress");
                return IPAddress.Parse(tmp != null ? tmp.Value : null);
            }
        }

        /// <summary>
        /// The parameter name is the transport appended to ProtocolPort, so "tcp" reads
        /// ProtocolPorttcp. int.Parse throws if the value is missing or not a number.
        /// </summary>
        public int GetProtocolPort(string strTransport) {
            var tmp = GetParameter("ProtocolPort" + strTransport);
            return int.Parse(tmp != null ? tmp.Value : null);
        }

        public override string Name {
            get { return "_GprsSettings"; }
        }

        /// <summary>
        /// Special is set and saved whether or not LoadByName found a row. ExecuteAuthorize then
        /// requires _ExecuteSpecialCommandAll, or a tag that includes the command, before it can
        /// run.
        /// </summary>
        public override void Install(Privitix.Reflection.LoadableType typeInfo) {
            base.Install(typeInfo);

            // Because the command needs to be executed with special privelages
            GateCmdDAOSQL gateCmdDAO = WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetGateCmdDAO();
            try {
                gateCmdDAO.LoadByName(Namespace, Name);
            }
            catch ( NotFoundException ) {
            }
            gateCmdDAO.Special = true;
            gateCmdDAO.Update();

        }
    }
}

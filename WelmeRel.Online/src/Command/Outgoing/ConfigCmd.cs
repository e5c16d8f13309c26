using Privitix.Message;
using Privitix.Nmea;
using Privitix.Serialization;
using Privitix.Text;
using NLog;
using System;
using System.Collections.Generic;

namespace WelmeRel.Online.Command.Outgoing {
    /// <summary>
    /// Collects received FRVAL parameters, then runs the unit-specific Execute on Commit. Parameter
    /// lookups prefer received values and fall back to the device's stored ones.
    /// </summary>
    public abstract class ConfigCmd : OutgoingCmd {

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Parameter names are matched case-insensitively, so "deviceimei" and "DeviceImei" share
        /// one entry.
        /// </summary>
        private Dictionary<string, TemplateVariable> m_dicParameters = new Dictionary<string, TemplateVariable>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Call the cmd using the received parameteres
        /// </summary>
        protected abstract void Execute();

        /// <summary>
        /// First starts looking into the FRVAL sentense variables and only accessing the database 
        /// if it doesnt exist in the received command.
        /// </summary>
        /// <param name="strName"></param>
        /// <returns></returns>
        protected TemplateVariable GetParameter(string strName) {
            TemplateVariable param = null;
            try {
                // Received FRVAL values win over database values, because DoProcessSentence fills
                // this dictionary first.
                if ( m_dicParameters.ContainsKey(strName) == true ) {
                    param = m_dicParameters[strName];
                } else {
                    // Otherwise get it from the database.
                    param = OutgoingDevice.GetParameter(strName);
                    // Only found values are cached, so a missing parameter is looked up again on
                    // every call and null is returned each time.
                    if ( param != null )
                        m_dicParameters[strName] = param;
                }
            }
            catch ( Exception ex ) {
                m_nlog.ErrorException(string.Format("Error getting parameter - {0}", strName), ex);
                throw;
            }
            return param;
        }

        public string DeviceImei {
            get {
                // Throws if the parameter is missing, since Value is read from a null result.
                return GetParameter("DeviceImei").Value;
            }
        }

        public MSISDN SmsProxyPhoneNumber {
            get {
                return MSISDN.Parse(GetParameter("SmsProxyPhoneNumber").Value);
            }
        }

        public override void Begin() {
           
        }

        protected override void DoProcessSentence(Sentence sentence) {
            // Collect the FRVAL sentences until we perform the cmd ourself.
            if ( FRVAL.IsFRVAL(sentence) == true ) {
                var frval = new FRVAL(sentence);
                try {
                    // A repeated FRVAL with the same name overwrites the earlier value, so the
                    // last one received is kept.
                    m_dicParameters[frval.Name] = TemplateVariable.Create(frval.Name, frval.Value);
                }
                catch ( Exception ) {
                    throw new GateCmdException("Error executing " + Namespace + "." + Name + " FRVAL " + frval.Name + " Value " + frval.Value);
                }
            }
        }
        public override void Commit() {

            // Execute runs before base.Commit so that a throwing Execute leaves the command
            // uncommitted.
            Execute();

            base.Commit();
        }

        public override void Rollback() {
        }
    }

}

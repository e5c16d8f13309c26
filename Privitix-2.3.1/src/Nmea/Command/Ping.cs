/*
 * Builds a "_Ping" command. Giving an IMEI makes it an inline command with an empty param-type
 * field, while the no-argument form keeps the base field.
 */
namespace Privitix.Nmea.Command {

    public class Ping : FRCMD {
        private const string _Ping = "_Ping";
        private bool m_bTrackerOne = false;

        public Ping(string strIMEI) : base(strIMEI, _Ping, ParameterType.Inline) {
            this.m_bTrackerOne = true;
        }

        public Ping() : base(null, _Ping) {}

        protected override string ParamTypeField {
            get { return m_bTrackerOne ? "" : base.ParamTypeField; }
        }

    }
}

using System;
using Privitix.Message;
using Privitix.Geo;

namespace WelmeRel.Online.Directory
{
	/// <summary>
	/// This class provides a way of extending a trackpoint with a devicename value.
	/// </summary>
	abstract public class DeviceTrackPoint : TrackPoint
	{
        /// <summary>
        /// Class constructor.
        /// </summary>
        protected DeviceTrackPoint()
            : base()
        {
        }

        #region DeviceName Property

		/// <summary>
		/// All fields stay null until a derived class calls the matching setter, so every getter
		/// may return null.
		/// </summary>
		private string m_strDeviceName = null;
        /// <summary>
        /// Sets the device name.
        /// </summary>
        /// <param name="strName">The device name.</param>
		protected void SetDeviceName(string strName)
		{
			m_strDeviceName = strName;
		}
        /// <summary>
        /// Gets the device name.
        /// </summary>
		public virtual string DeviceName
		{
			get
			{
				return m_strDeviceName;
			}
		}

		#endregion // Device Property

        #region Version Property

        /// <summary>
        /// A null version means none was set, not version 0.0.
        /// </summary>
        private System.Version m_ver = null;
        /// <summary>
        /// Sets the version.
        /// </summary>
        /// <param name="ver">The version</param>
        protected void SetVersion(System.Version ver)
        {
            m_ver = ver;
        }
        /// <summary>
        /// Gets the version.
        /// </summary>
        public virtual System.Version Version
        {
            get
            {
                return m_ver;
            }
        }

        #endregion // Version Property

        #region IMEI Property

        /// <summary>
        /// Stored as given; the IMEI is not checked for length or digits here.
        /// </summary>
        private string m_strIMEI = null;

        /// <summary>
        /// Sets the IMEI.
        /// </summary>
        /// <param name="strIMEI">The IMEI.</param>
        protected void SetIMEI(string strIMEI)
        {
            m_strIMEI = strIMEI;
        }

        /// <summary>
        /// Gets the IMEI.
        /// </summary>
        public virtual string IMEI
        {
            get
            {
                return m_strIMEI;
            }
        }

        #endregion // IMEI Property

        #region MSISDN Property

        /// <summary>
        /// Nullable so that "no phone number" can be told apart from a default MSISDN value.
        /// </summary>
        private MSISDN? m_MSISDN = null;
        /// <summary>
        /// Sets the MSISDN (phone number).
        /// </summary>
        /// <param name="msisdn">The MSISDN.</param>
        protected void SetMSISDN(MSISDN msisdn)
        {
            // The setter takes a non-nullable MSISDN, so once set the value cannot be cleared back
            // to null through it.
            m_MSISDN = msisdn;
        }
        /// <summary>
        /// Gets the MSISDN.
        /// </summary>
        public virtual MSISDN? MSISDN
        {
            get
            {
                return m_MSISDN;
            }
        }

        #endregion // MSISDN Property

        #region OriginalMessage

        /// <summary>
        /// Holds the raw received text alongside the parsed track point, for callers that need the
        /// unparsed form.
        /// </summary>
        private string m_strOriginalMessage = null;
        /// <summary>
        /// Set the original message that was received.
        /// </summary>
        /// <param name="strOriginalMessage">The original message that was received.</param>
        protected void SetOriginalMessage(string strOriginalMessage)
        {
            m_strOriginalMessage = strOriginalMessage;
        }
        /// <summary>
        /// Gets the original message that was received.
        /// </summary>
        public virtual string OriginalMessage
        {
            get
            {
                return m_strOriginalMessage;
            }
        }
        #endregion // OriginalMessage
	}
}

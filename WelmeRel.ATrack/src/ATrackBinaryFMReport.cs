namespace WelmeRel.ATrack
{
	/// <summary>
	/// Report for 'G'-prefixed messages; the bytes are kept as received and not decoded.
	/// </summary>
	public class ATrackBinaryFMReport
		:
		ATrackBinaryReport
	{
		#region Private Attributes
		private byte[] m_arrData = null;
		#endregion

		#region Constructor

        public ATrackBinaryFMReport(byte[] arrData)
            : base((byte[])null)
		{	
			m_arrData = arrData;
		}
		#endregion

        #region Overridden Methods

        protected override void Parse(byte[] arrData, ReportFormat format)
        {
            //don't parse these reports
        }

        /// <summary>
        /// If this method is overridden the length of the report is returned from the subclass
        /// rather than calculated from the attribute 'length' of the report
        /// </summary>
        public override int ReportLength
        {
            // The stored length decides how far the parser advances past this report.
            get { return m_arrData.Length; }
        }

        /// <summary>
        /// If this method is overridden the binary report is returned from the subclass
        /// rather than as expected by the 'length' of the report.
        /// </summary>
        public override byte[] ToByteArray()
        {
            return m_arrData;
        }

        #endregion
	}
}

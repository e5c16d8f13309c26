using System;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// Data from the Garmin terminal on the unit's serial port (type 0x04), passed on to the slave
    /// client as it is.
    /// </summary>
    public class CydaTroBinaryGarminFMI : CydaTroBinaryBase
    {
        private byte[] m_arrGarminData = null;

        public CydaTroBinaryGarminFMI(byte[] arrData) : base(arrData) { }

        /// <summary>
        /// The Garmin FMI packet(s).
        /// </summary>
        public byte[] GarminData
        {
            get { return m_arrGarminData; }
        }

        protected override void Parse(byte[] arrData)
        {
            try
            {
                base.Parse(arrData);
                SetMessageLength(6 + CydaTroBinaryParser.ParseUInt16(arrData, 4));
                m_arrGarminData = new byte[MessageLength - 6];
                Array.Copy(arrData, 6, m_arrGarminData, 0, m_arrGarminData.Length);
            }
            catch (Exception ex)
            {
                throw new FormatException("Could not parse binary Garmin data", ex);
            }
        }

        protected override byte[] Build()
        {
            throw new NotSupportedException("Garmin data to the unit goes in an AT$SNDGA command.");
        }
    }
}

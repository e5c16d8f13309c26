using System;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// Error message of the unit (type 0x06): a 16-bit error code, e.g. for a command it could not
    /// run.
    /// </summary>
    public class CydaTroBinaryError : CydaTroBinaryBase
    {
        private int m_iErrorCode = 0;

        public CydaTroBinaryError(byte[] arrData) : base(arrData) { }

        public int ErrorCode
        {
            get { return m_iErrorCode; }
        }

        protected override void Parse(byte[] arrData)
        {
            try
            {
                base.Parse(arrData);
                SetMessageLength(6 + CydaTroBinaryParser.ParseUInt16(arrData, 4));
                if (MessageLength >= 8)
                {
                    m_iErrorCode = CydaTroBinaryParser.ParseUInt16(arrData, 6);
                }
            }
            catch (Exception ex)
            {
                throw new FormatException("Could not parse binary error", ex);
            }
        }

        protected override byte[] Build()
        {
            throw new NotSupportedException("Errors come from the unit only.");
        }
    }
}

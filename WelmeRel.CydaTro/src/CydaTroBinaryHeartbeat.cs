using System;

namespace WelmeRel.CydaTro
{
    /// <summary>
    /// Heartbeat of a unit on a GPRS connection (type 0x03); its data is the unit's IMEI (8
    /// bytes) when present.
    /// </summary>
    public class CydaTroBinaryHeartbeat : CydaTroBinaryBase
    {
        public CydaTroBinaryHeartbeat(byte[] arrData) : base(arrData) { }

        protected override void Parse(byte[] arrData)
        {
            try
            {
                base.Parse(arrData);
                SetMessageLength(6 + CydaTroBinaryParser.ParseUInt16(arrData, 4));
                if (MessageLength >= 6 + 8)
                {
                    SetIMEI(CydaTroBinaryParser.ParseUInt64(arrData, 6).ToString());
                }
            }
            catch (Exception ex)
            {
                throw new FormatException("Could not parse binary heartbeat", ex);
            }
        }

        protected override byte[] Build()
        {
            throw new NotSupportedException("Heartbeats come from the unit only.");
        }
    }
}

/*
 * Message IDs read from the first byte of an MTP packet body.
 */
namespace WelmeRel.Sierra
{
    public enum MtpMessageID
    {
        MT_SUM_REG_IND = 0,
        MT_CONF_RSP = 1,
        MT_SUM_RSP = 2,
        MT_CONF_REQ = 128,
        MT_SUM_REQ = 129,
        MT_ALM_RST_IND = 130,
    }
}

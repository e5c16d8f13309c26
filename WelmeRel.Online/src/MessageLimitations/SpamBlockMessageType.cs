/*
 * Message channel that a spam block applies to: email or SMS.
 */
namespace WelmeRel.Online.MessageLimitations
{
    public enum SpamBlockMessageType
    {
        Email = 0,
        Sms = 1
    }
}

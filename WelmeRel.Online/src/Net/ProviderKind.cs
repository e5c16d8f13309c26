/*
 * Kind of provider: general message, SMS or email.
 */
namespace WelmeRel.Online.Net
{
    public enum ProviderKind
    {
        MessageProvider = 0,
        SmsProvider = 1,
        EmailProvider = 2
    }
}

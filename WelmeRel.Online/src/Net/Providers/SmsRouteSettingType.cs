/*
 * Keys for SMS route settings: application tag, phone number pattern and MSISDN.
 */
namespace WelmeRel.Online.Net.Providers
{
    public enum SmsRouteSettingType
    {
        ApplicationTag = 0,
        PhoneNumberPattern = 1,
        MSISDN = 2
    }
}

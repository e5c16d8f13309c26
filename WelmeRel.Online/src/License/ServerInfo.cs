/*
 * Plain data holder pairing an IP string with a flag marking it new.
 */
namespace WelmeRel.Online.License
{
    public class ServerInfo
    {
        public bool IsNew { get; set; }

        public string IP { get; set; }
    }
}

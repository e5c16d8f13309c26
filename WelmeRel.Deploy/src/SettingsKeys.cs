/*
 * Names the settings key for the deploy repository URL.
 */
namespace WelmeRel.Deploy
{
    public class SettingsKeys
    {
        public static readonly string DEPLOY_REPOSITORY_URL = "DEPLOY_REPOSITORY_URL";
    }
}

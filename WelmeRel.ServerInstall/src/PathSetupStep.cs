namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Work of the path setup step, like InstallStep for the install page; the setup creates one with the
    /// path page. Its work (checking the folder, the web site and the virtual directory) is done by the
    /// path page's handlers in WelmeRelServerSetup, so it has no members.
    /// </summary>
    public class PathSetupStep
    {
    }
}

namespace WelmeRel.ServerInstall
{
    /// <summary>
    /// Which choices the welcome page offers: a new install, upgrade or uninstall of an older install, or
    /// only uninstall of an install of this or a newer version.
    /// </summary>
    public enum ActivePanelMode
    {
        InstallNew,
        UninstallAndUpgrade,
        Uninstall
    }
}

namespace Privitix.Ioc
{
    /// <summary>
    /// Configuration handed to every IIocInstaller by the container bootstrap. The installers
    /// read nothing from it yet.
    /// </summary>
    public interface IIocConfigurationStore
    {
    }
}

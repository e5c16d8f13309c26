namespace Privitix.Web.UI
{
    /// <summary>
    /// A user control hosted by the web UI (implemented by UserControlBase).
    /// </summary>
    public interface IUserControl
    {
    }
}

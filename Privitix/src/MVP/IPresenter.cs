namespace Privitix.MVP
{
    /// <summary>
    /// A presenter driving an IView.
    /// </summary>
    public interface IPresenter
    {
    }
}

namespace Privitix.MVP
{
    /// <summary>
    /// A view used by a presenter.
    /// </summary>
    public interface IView
    {
        /// <summary>
        /// Application context of the view.
        /// </summary>
        ApplicationContext ApplicationContext
        {
            get;
        }
    }
}

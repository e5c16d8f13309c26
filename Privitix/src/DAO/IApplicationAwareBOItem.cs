namespace Privitix.DAO
{
    /// <summary>
    /// An item that belongs to an application.
    /// </summary>
    public interface IApplicationAwareBOItem
    {
        /// <summary>
        /// An application ID of 0 is not asserted by ISession.AssertApplicationID.
        /// </summary>
        int GetApplicationID();
    }
}

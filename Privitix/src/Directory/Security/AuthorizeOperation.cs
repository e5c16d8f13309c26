namespace Privitix.Directory.Security
{
    /// <summary>
    /// Serves as a hook for an exposed method. 
    /// Functionality in this class is allowed to have privilege checks and will be executed only if the session has the required privileges.
    /// </summary>

    public abstract class AuthorizeOperation
    {
        /// <summary>
        /// By overriding this method and make calls to ApplicationPrivilege to check
        /// privileges. If privilege check is successful, return from this method should be <c>true</c>.
        /// Otherwise the functionality to be executed in this private class should not be executed.
        /// </summary>
        public abstract bool Authorize(Session session);
    }
}

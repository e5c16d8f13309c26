namespace Privitix.DAO
{
    /// <summary>
    /// All exceptions that can occur
    /// </summary>
    public enum SqlError
    {
        /// <summary>
        /// Fallback when a SQL failure is not classified.
        /// </summary>
        Unknown,
        DuplicatedKey
    }
}

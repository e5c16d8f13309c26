namespace Privitix.Web.UI
{
    using Privitix.Security;
    using System.Security.Cryptography;
    using Privitix.Data;

    /// <summary>
    /// A page layout that can absorb another layout's content.
    /// </summary>
    public interface ILayout
    {
        /// <summary>
        /// Merges the given layout into this one.
        /// </summary>
        void Merge(ILayout layout);
    }
}

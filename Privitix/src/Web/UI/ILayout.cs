/*
 * Layouts that can be combined, one merged with another through Merge.
 */
namespace Privitix.Web.UI
{
    using System.Security.Cryptography;

    public interface ILayout
    {
        void Merge(ILayout layout);
    }
}

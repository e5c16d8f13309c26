using System.Web.UI.WebControls;

namespace Privitix.Web
{
    /// <summary>
    /// Signature of delegate to a function that returns the contents of a TableCell.
    /// </summary>
    public delegate string GetCellTextHandler( TableCell cell );
}

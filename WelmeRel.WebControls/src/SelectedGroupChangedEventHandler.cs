/*
 * Declares the handler delegate for selected-group changes, carrying GroupEventArgs.
 */
using System.Web;
using Privitix.Directory;
using Privitix.DAO;
namespace WelmeRel.WebControls
{
    public delegate void SelectedGroupChangedEventHandler(object sender, GroupEventArgs e);
}

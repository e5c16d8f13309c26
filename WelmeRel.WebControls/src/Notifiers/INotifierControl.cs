using Privitix.Text;
using Privitix.Web.UI;
using WelmeRel.Online.Notification;

namespace WelmeRel.WebControls.Notifiers
{
  /// <summary>
  /// This interface is used by the NotifierControlList and the NotifierCreateForm control.
  /// All notifier edit controls have to implement this interface.
  /// </summary>
  public interface INotifierControl : IUserControl
  {
    string ID { get; set; }
    
    /// <summary>
    ///  Converts the notifier edit control to a Notifier. This method is called when a control needs to be saved.
    /// </summary>
    /// <returns></returns>
    Notifier ToNotifier(int iNotifierID);

    /// <summary>
    /// This method is called when a control needs to be loaded, and its state is saved in a Notifier.
    /// </summary>
    /// <param name="notifier"></param>   
    void FromNotifier(Notifier notifier, ITemplateResolver templateResolver);
  }
}

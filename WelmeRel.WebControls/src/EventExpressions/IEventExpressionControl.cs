using System;

using Privitix.Web.UI;
using WelmeRel.Online.Event;

namespace WelmeRel.WebControls.EventExpressions
{
  public interface IEventExpressionControl : IUserControl
  {
    string ID { get; set; }
    
    /// <summary>
    /// Raised when the user changes an input, letting the host mark the edited expression as
    /// unsaved.
    /// </summary>
    event EventHandler OnIsDirty;

    /// <summary>
    ///  Converts the event expression control to an EventExpression. This method is called when a control needs to be saved.
    /// </summary>
    /// <returns></returns>
    EventExpression ToEventExpression(int iEventExpressionID);

    /// <summary>
    /// This method is called when a control needs to be loaded, and its state is saved in an EventExpression.
    /// </summary>
    /// <param name="expression"></param>   
    void FromEventExpression(EventExpression expression);
  }
}

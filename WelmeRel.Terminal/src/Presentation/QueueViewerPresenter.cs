/*
 * Shows the command queue or the SMS queue, filtered, in a view. The presenter subscribes to the
 * view's filter event when it is constructed, and after that it only reacts to that event. Each
 * event picks a reader by the queue name and copies the reader's result into a list. It then hands
 * the list to the view and blanks the view's error text. If anything throws, only the error text
 * is set and the listing is not updated.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Message;
using WelmeRel.Online.Command;

namespace WelmeRel.Terminal.Presentation
{
  public delegate void FilterQueueEventHandler( string strQueue, 
                                                DateTime dtStartTime,
                                                DateTime dtEndTime,
                                                List<DeliveryStatus> statusList,
                                                string strFullText,
                                                string strCommand );

  public interface IQueueViewerView : Privitix.MVP.IView
  {
    event FilterQueueEventHandler OnFilterQueue;

    void ListCommandsQueue( IEnumerable<CmdQueueItemBag> listQueue );
    void ListSmsQueue( IEnumerable<ProviderMessageBag> listQueue );
    void SetError ( string strMessage );
  }

  public class QueueViewerPresenter : Privitix.MVP.IPresenter
  {
    private readonly IQueueViewerView m_queueViewerView;


    public QueueViewerPresenter( IQueueViewerView queueViewerView )
    {
      m_queueViewerView = queueViewerView;
      // Without this subscription the presenter never receives filter requests, because the event
      // is its only entry point.
      m_queueViewerView.OnFilterQueue += new FilterQueueEventHandler( m_queueViewerView_OnFilterQueue );
    }

    /// <summary>
    /// The queue name is compared with a case-sensitive ==. Any value other than "Commands" or
    /// "SMS" is ignored without listing anything or setting an error.
    /// </summary>
    private void m_queueViewerView_OnFilterQueue( string strQueue,
                                                  DateTime dtStartTime,
                                                  DateTime dtEndTime,
                                                  List<DeliveryStatus> statusList,
                                                  string strFullText,
                                                  string strCommand )
    {
      // List the commands queue
      if ( strQueue == "Commands" )
      {
        try
        {
          CmdQueueItemReader reader = new CmdQueueItemReader();
          // Copying into a List enumerates the reader's result here, inside the try, so errors
          // raised while rows are read reach the catch below rather than the view.
          IList<CmdQueueItemBag> listQueue = new List<CmdQueueItemBag>( reader.GetQueueList( dtStartTime, dtEndTime, statusList, strFullText, strCommand ) );
          m_queueViewerView.ListCommandsQueue( listQueue );
          // Runs only after a successful listing, replacing any earlier error text with an empty
          // string.
          m_queueViewerView.SetError( string.Empty );
        }
        catch ( Exception e )
        {
          m_queueViewerView.SetError( "Error. (" + e.Message + ")" );
        }
      }
      // list the SMS queue
      else if ( strQueue == "SMS" )
      {
        try
        {
          ProviderMessageReader reader = new ProviderMessageReader();
          // The SMS reader takes no command filter, so strCommand has no effect for this queue.
          IList<ProviderMessageBag> listQueue = new List<ProviderMessageBag>( reader.GetQueueList( dtStartTime, dtEndTime, statusList, strFullText ) );
          m_queueViewerView.ListSmsQueue( listQueue );
          m_queueViewerView.SetError( string.Empty );
        }
        catch ( Exception e )
        {
          m_queueViewerView.SetError( "Error. (" + e.Message + ")" );
        }
      }
    }
  }
}

/*
 * Serves a terminal search screen. The constructor subscribes to the view's three events: device
 * search, unknown connections and current connections. A device search loads the matching devices
 * and all device definitions. It pairs each device with its definition by ID and wraps each pair
 * in a TerminalDevice before passing the list to the view. The two connection handlers ask
 * TerminalClient for session lists with different start times and flags. They report success or
 * failure through SetError.
 */
using System;
using System.Collections.Generic;

using WelmeRel.Online.Directory;

namespace WelmeRel.Terminal.Presentation
{
  public delegate void SearchDeviceEventHandler( string strQuery );
  public delegate void ListCurrentConnectionsEventHandler( int iTimelimit );

  public interface ITerminalSearchView : Privitix.MVP.IView
  {
    event SearchDeviceEventHandler OnSearchDevice;

    event EventHandler OnListUnknownConnections;

    event ListCurrentConnectionsEventHandler OnListCurrentConnections;

    void ListDevices( IEnumerable<TerminalDevice> listDevices );

    void ListUnknownConnections( IEnumerable<TerminalSessionBag> listTerminalSessions );

    void ListCurrentConnections( IEnumerable<TerminalSessionBag> listTerminalSessions );

    void SetError( string strMessage );
  }


  public class TerminalSearchPresenter : Privitix.MVP.IPresenter
  {
    /// <summary>
    /// Assigned once in the constructor, which also subscribes the handlers to this view's events.
    /// </summary>
    private ITerminalSearchView m_terminalSearchView = null;

    public TerminalSearchPresenter( ITerminalSearchView terminalSearchView )
    {
      this.m_terminalSearchView = terminalSearchView;
      this.m_terminalSearchView.OnSearchDevice += new SearchDeviceEventHandler( m_terminalSearchView_OnDeviceSearch );
      this.m_terminalSearchView.OnListUnknownConnections += new EventHandler( m_terminalSearchView_OnListUnknownConnections );
      this.m_terminalSearchView.OnListCurrentConnections += new ListCurrentConnectionsEventHandler( m_terminalSearchView_OnListCurrentConnections );
    }

    /// <summary>
    /// Search for terminals
    /// </summary>
    private void m_terminalSearchView_OnDeviceSearch( string strQuery )
    {
      // get devices
      DeviceReader deviceReader = new DeviceReader();
      IEnumerable<DeviceBag> devices = deviceReader.GetActiveByQuery( strQuery );

      // get definitions
      DeviceDefinitionReader devdefReader = new DeviceDefinitionReader();
      // All definitions are loaded once, so matching each device searches this in-memory list
      // instead of querying per device.
      List<DeviceDefinition> listDevDefs = new List<DeviceDefinition>( devdefReader.LoadAll() );

      List<TerminalDevice> listTerminals = new List<TerminalDevice>();

      foreach ( DeviceBag device in devices )
      {
        // Find scans the list linearly and returns the first definition with the same ID, or the
        // type's default value when none matches; that value is passed to TerminalDevice
        // unchanged.
        DeviceDefinition devDef = listDevDefs.Find( delegate( DeviceDefinition dd )
        {
          return dd.ID == device.DeviceDefinitionID;
        } );

        // The TerminalDevice constructor loads the applications of the device's owner, so each
        // device in the result adds one application lookup.
        listTerminals.Add( new TerminalDevice( device, devDef ) );
      }

      // Unlike the connection handlers, this handler neither catches exceptions nor calls
      // SetError, so a failing reader propagates to the code that raised the event.
      m_terminalSearchView.ListDevices( listTerminals );
    }

    private void m_terminalSearchView_OnListUnknownConnections( object sender, EventArgs e )
    {
      try
      {
        // Passes DateTime.MinValue, the earliest representable time, as the start, and false where
        // the current-connections handler passes true.
        m_terminalSearchView.ListUnknownConnections( TerminalClient.GetSessionList( DateTime.MinValue, false ) );
        m_terminalSearchView.SetError( string.Empty );
      }
      catch ( Exception x )
      {
        m_terminalSearchView.SetError( "Unable to get unknown connections. (" + x.Message + ")" );
      }
    }

    private void m_terminalSearchView_OnListCurrentConnections( int iTimelimit )
    {
      // TimeSpan(hours, minutes, seconds) makes iTimelimit a count of minutes: with 15 at a local
      // 10:30, the start time is 10:15. A negative value gives a start in the future.
      DateTime timelimitStartTime = DateTime.Now.Subtract( new TimeSpan( 0, iTimelimit, 0 ) );

      try
      {
        m_terminalSearchView.ListCurrentConnections( TerminalClient.GetSessionList( timelimitStartTime, true ) );
        m_terminalSearchView.SetError( string.Empty );
      }
      catch ( Exception x )
      {
        m_terminalSearchView.SetError( "Unable to get current connections. (" + x.Message + ")" );
      }
    }
  }
}

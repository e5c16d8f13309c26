using System.Collections.Generic;

using WelmeRel.Online.Directory;
using Privitix.Directory;

namespace WelmeRel.Terminal.Presentation
{
  /// <summary>
  /// TerminalDevice. This is a "value object". It consists of two
  /// other objects: DeviceBag and DeviceDefinition.
  /// No logic here.
  /// </summary>
  public class TerminalDevice
  {
    /// <summary>
    /// Device in Device table
    /// </summary>
    private readonly DeviceBag m_device;
    /// <summary>
    /// Device definition in DeviceDefinition table.
    /// </summary>
    private readonly DeviceDefinition m_deviceDef;
    /// <summary>
    /// The list of Applications.
    /// </summary>
    private readonly Application[] m_arrApps;

    public DeviceBag Device
    {
      get
      {
        return this.m_device;
      }
    }

    public DeviceDefinition DeviceDefinition
    {
      get
      {
        return this.m_deviceDef;
      }
    }

    public Application[] Application
    {
      get
      {
        return this.m_arrApps;
      }
    }

    public TerminalDevice( DeviceBag device, DeviceDefinition deviceDef )
    {
      this.m_device = device;
      this.m_deviceDef = deviceDef;
      // Each instance loads the owner's applications from storage in its constructor, so building
      // many devices costs one lookup per device.
      this.m_arrApps = m_GetApplicationList( device.OwnerID );
    }

    private Application[] m_GetApplicationList( int iUserId )
    {
      ApplicationSearch appSearch = new ApplicationSearch();
      appSearch.LoadApplicationByUser( iUserId );
      // The copy gives every device its own array, so callers changing it affect no other
      // instance.
      List<Application> listApp = new List<Application>( appSearch.Applications );
      return listApp.ToArray();
    }
  }
}

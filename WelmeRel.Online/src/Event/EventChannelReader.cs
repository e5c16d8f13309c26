/*
 * Returns new placeholder channels without reading any storage.
 */
using System;
using System.Web;

using Privitix.Serialization;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Event.DAO;

namespace WelmeRel.Online.Event {
	[Obsolete("Removed. This is just a NOP implementation to not break third party code")]
	public class EventChannelReader
  {
    /// <summary>
    /// The name is ignored, and every call returns a new, identical channel.
    /// </summary>
    public EventChannel GetChannel(string name)
    {
      return new EventChannel();
    }
    
    /// <summary>
    /// The one fixed channel.
    /// </summary>
    public EventChannel[] GetAll()
    {
      // Returns a one-element array holding a new channel.
      return new EventChannel[] { new EventChannel() };
    }

    /// <summary>
    /// Each call creates a new reader; no instance is shared.
    /// </summary>
    public static EventChannelReader GetReader()
    {
      return new EventChannelReader();
    }
  }
}

/*
 * Hands out a new state carrying the requested name on each call; nothing is looked up, so equal
 * names give distinct objects.
 */
using System;
using System.Web;

using Privitix.Serialization;

using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Event
{
	[Obsolete("Removed. This is just a NOP implementation to not break third party code")]
	public class EventStateReader
  {
    public EventState GetState(string name)
    {
      return new EventState(name);
    }
    
    public static EventStateReader GetReader()
    {
      return new EventStateReader();
    }
  }
}

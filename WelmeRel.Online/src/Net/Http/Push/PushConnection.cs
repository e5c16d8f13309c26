/*
 * Base for push connections, which expose an ID and a session. Equality and hash code combine
 * runtime type and ID, so two objects of one class with equal IDs count as the same connection.
 */
using System;

namespace WelmeRel.Online.Net.Http.Push
{
	public abstract class PushConnection : IDisposable
	{
		public abstract String ID { get;}
		public abstract Privitix.Directory.Session Session { get; }

		public override String ToString()
		{
			return GetType().Name;
		}

		public override int GetHashCode()
		{
			return GetType().GetHashCode() ^ ID.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			if (obj != null && obj.GetType().Equals(GetType()) && ID.Equals(((PushConnection)obj).ID))
			{
				return true;
			}
			else
				return false;
		}


		#region IDisposable Members

		public abstract void Dispose();

		#endregion
	}
}

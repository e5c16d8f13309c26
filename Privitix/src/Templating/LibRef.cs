using System;

namespace Privitix.Templating
{
	/// <summary>
	/// Reference to an object of the template library by its fixed template guid.
	/// </summary>
	public class LibRef
	{
		private Guid m_objectGuid;

		public LibRef(Guid objectGuid)
		{
			m_objectGuid = objectGuid;
		}

		public Guid ObjectGuid
		{
			get { return m_objectGuid; }
		}
	}
}

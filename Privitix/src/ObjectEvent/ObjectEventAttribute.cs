/*
 * Marks a class with an object event it responds to: a publisher type and operation, optionally
 * narrowed to one publisher ID and subscriber ID. AllowMultiple lets a class carry several.
 */
using System;

namespace Privitix.ObjectEvent
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ObjectEventAttribute : Attribute
	{
		public int SubscriberID { get; private set; }

		public int PublisherID { get; private set; }

		public Type PublisherType { get; private set; }

		public string Operation { get; private set; }

		public bool Enabled { get; set; }

		public ObjectEventAttribute(Type tPublisherType, string strOperation) : this(0, 0, tPublisherType, strOperation)
		{
		}

		public ObjectEventAttribute(int iPublisherID, Type tPublisherType, string strOperation) : this(0, iPublisherID, tPublisherType, strOperation)
		{
		}

		/// <summary>
		/// The shorter constructors pass 0 for whichever IDs they omit. Enabled starts true and is
		/// the only property with a public setter.
		/// </summary>
		public ObjectEventAttribute(int iSubscriberID, int iPublisherID, Type tPublisherType, string strOperation)
		{
			SubscriberID = iSubscriberID;
			PublisherID = iPublisherID;
			PublisherType = tPublisherType;
			Operation = strOperation;
			Enabled = true;
		}
	}
}

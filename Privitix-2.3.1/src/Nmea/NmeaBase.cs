using System;
using Privitix.Geo;

namespace Privitix.Nmea
{
	/// <summary>
	/// NmeaSentence is abstract and all its subclasses allows
	/// a convinient interface for receiving and sending specific
	/// sentence types, for example position reports (<see cref="RMC"/>)
	/// or gyro reports (<see cref="HDT"/>).
	/// </summary>
	public abstract class NmeaBase
	{
		/// <summary>
		/// Called by ToSentence() whenever the sentence is mutable and the API user changes
		/// a field in the typed sentence. At this point the sentence is expected to build the
		/// sentence instance.
		/// </summary>
		/// <returns>The NMEA sentence representing this instance</returns>
		protected abstract Sentence BuildSentence();

		/// <summary>
		/// Called by the protected contructor to this class that receives a Sentence instance.
		/// </summary>
		/// <param name="sentence">The native sentence to parse into a typed/advanced sentence.</param>
		protected abstract void ParseSentence(Sentence sentence);
		private Sentence								m_sentence			= null;

		/// <summary>
		/// Meant to be called by subclass that sends out sentences and decides what sentences control and
		/// how they should be built. It will result in that <see cref="BuildSentence"/> is called
		/// instead of <see cref="ParseSentence"/>.
		/// </summary>
		protected NmeaBase()
		{
		}

		/// <summary>
		/// Ment to be called by subclasses that parse sentences from external sources.
		/// </summary>
		/// <param name="sentence">The native NMEA sentence</param>
		protected NmeaBase(Sentence sentence)
		{
			ParseSentence(sentence);
			m_sentence = sentence;
		}

		/// <summary>
		/// The subclass NMEA sentence instance
		/// </summary>
		/// <returns>An instance of <see cref="Sentence"/></returns>
		public virtual Sentence ToSentence()
		{
			lock(this)
			{
				if(m_sentence == null)
				{
					m_sentence = BuildSentence();
				}
			}
			return m_sentence;
		}

		/// <summary>
		/// Perhaps you need a string representation too. It's the <b>NOT</b> translated sentence.
		/// </summary>
		/// <returns>A string</returns>
		public override string ToString()
		{
			return ToSentence().ToString();
		}

		/// <summary>
		/// Ask for a byte array representation of this sentence.
		/// </summary>
		/// <returns>Byte array of the sentence</returns>
		public virtual byte[] ToByteArray()
		{
			return ToSentence().ToByteArray();
		}

		public override bool Equals(object obj)
		{
			NmeaBase n		= null;
			bool		bRet= false;

			try
			{
				n	= (NmeaBase)obj;
				bRet= ToSentence().Equals(n.ToSentence());
			}
			catch(Exception)
			{
			}

			return bRet;
		}

		public override int GetHashCode()
		{
			return ToSentence().GetHashCode ();
		}
	}
}

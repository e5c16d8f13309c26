using System;

namespace Privitix.Nmea
{
	/// <summary>
	/// A base class for all NMEA NmeaCommands. Has methods to parse Sentences into its different parameters.
	/// Also has methods to build Sentences from its parameters.
	/// </summary>
	public abstract class NmeaBase
	{
		/// <summary>
		/// Must be implemented by subclasses. Sets the fileds of the sentence parameter from the parameters given to the constructor
		/// </summary>
		/// <returns>The new Sentence</returns>
		protected abstract Sentence BuildSentence();

		/// <summary>
		/// Must be implemented by subclasses. Fills the parameters given to the constructor from the fields in the sentence.
		/// </summary>
		/// <param name="sentence"></param>
		protected abstract void ParseSentence(Sentence sentence);

		private Sentence m_sentence = null;

		/// <summary>
		/// Constructor
		/// </summary>
		protected NmeaBase()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sentence"></param>
		protected NmeaBase(Sentence sentence)
		{
			this.m_sentence = sentence;
			// This calls the overridden ParseSentence before the subclass constructor body and
			// field initialisers of the subclass have run.
			ParseSentence(sentence);
		}

		/// <summary>
		/// Returns the sentence of the object
		/// </summary>
		/// <returns></returns>
		public virtual Sentence ToSentence()
		{
			if (m_sentence == null)
			{
				// Built once and cached, so later changes do not alter the sentence returned.
				m_sentence = BuildSentence();
			}
			return m_sentence;
		}

		/// <summary>
		/// Returns the string representation of the NMEA sentence.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return ToSentence().ToString();
		}

		/// <summary>
		/// Returns the byte array representing the NMEA sentence.
		/// </summary>
		/// <returns></returns>
		public virtual byte[] ToByteArray()
		{
			return ToSentence().ToByteArray();
		}

		/// <summary>
		/// Compares two NMEA objects.
		/// </summary>
		/// <param name="obj">The object to compare to.</param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			NmeaBase otherSentence = null;
			bool bRes = false;
			try
			{
				// A null or non-NmeaBase argument throws here and the catch turns it into false.
				otherSentence = (NmeaBase) obj;
				// Two objects are equal when their sentences are equal, whatever their class.
				bRes = this.ToSentence().Equals(otherSentence.ToSentence());
			} 
			catch (Exception) 
			{
			}
			return bRes;
		}

		/// <summary>
		/// Returns the hashcode
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// The hash code follows Equals, so equal objects hash alike.
			return ToSentence().GetHashCode();
		}
	}
}

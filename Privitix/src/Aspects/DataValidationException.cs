/*
 * Carries several validation errors at once. The collection constructor keeps them all in
 * InnerExceptions and uses the first as InnerException, and ToString appends each one after the
 * base text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Privitix.Functional.Linq;

namespace Privitix.Aspects
{
	[Serializable]
	public class DataValidationException : Exception
	{
		public ReadOnlyCollection<Exception> InnerExceptions { get; private set; }

		/// <summary>
		/// This constructor and the next two leave InnerExceptions null, which ToString checks for.
		/// </summary>
		public DataValidationException()
			: base()
		{ }

		public DataValidationException(string message)
			: base(message)
		{ }

		public DataValidationException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		/// <summary>
		/// A null or empty sequence gives an empty InnerExceptions and a null InnerException.
		/// </summary>
		public DataValidationException(IEnumerable<Exception> innerExceptions)
			: base("One or more errors occured", (innerExceptions != null) && innerExceptions.Any() ? innerExceptions.ElementAt(0) : null)
		{
			InnerExceptions = new ReadOnlyCollection<Exception>((innerExceptions != null) ? innerExceptions.ToList() : new List<Exception>()); //	To count and iterate
		}

		/// <summary>
		/// After deserialization InnerExceptions is null, so ToString lists no gathered errors for that instance.
		/// </summary>
		protected DataValidationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{ }

		public override string ToString()
		{
			var str = base.ToString();

			// Each error adds a block such as "---> (Inner Exception #0) ...<---", numbered from
			// 0.
			for (var i = 0; InnerExceptions != null && i < InnerExceptions.Count; ++i)
			{
				str = string.Format(
					System.Globalization.CultureInfo.InvariantCulture,
					"{0}{1}---> (Inner Exception #{2}) {3}{4}{5}",
					str,
					Environment.NewLine,
					i,
					InnerExceptions[i],
					"<---",
					Environment.NewLine
					);
			}

			return str;
		}
	}
}

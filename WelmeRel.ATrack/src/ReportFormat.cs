/*
 * Builds a ReportFormat from a stored AT$FORM or AT$SATC command plus an AT$FMSC command,
 * collecting the '%'-separated extra field names and whether a user-defined format is set.
 */
namespace WelmeRel.ATrack
{
	using System;

	public class ReportFormat
	{
		public string[] ExtraFields = null;
		public bool UserDefinedFormat = false;

		#region Parse
		public static ReportFormat Parse(string formOrSatc, string fmsc)
		{
			ReportFormat format = new ReportFormat();
			string fields = null;

			if (!String.IsNullOrEmpty(formOrSatc))
			{
				string formString = formOrSatc;
				if (formString.StartsWith("AT$FORM", StringComparison.InvariantCultureIgnoreCase))
				{
					// Splitting on ',' and '=' makes the command chunk 0, so
					// 'AT$FORM=a,b,c,"%X%Y",e,1' gives chunk 4 as %X%Y and chunk 6 "1", which
					// makes UserDefinedFormat true.
					string[] chunks = formString.Split(new char[] { ',', '=' });
					fields = chunks.Length > 4 ? chunks[4].Trim('\"') : null;
					format.UserDefinedFormat = chunks.Length > 6 ? chunks[6] == "1" : false;
				}
				if (formString.StartsWith("AT$SATC", StringComparison.InvariantCultureIgnoreCase))
				{
					string[] chunks = formString.Split(new char[] { ',', '=' });
					fields = chunks.Length > 5 ? chunks[5].Trim('\"') : null;
					format.UserDefinedFormat = !String.IsNullOrEmpty(fields); // UserDefinedFormat is always set if extra fields are used
				}
			}

			if (!String.IsNullOrEmpty(fmsc))
			{
				string formString = fmsc;
				if (formString.StartsWith("AT$FMSC", StringComparison.InvariantCultureIgnoreCase))
				{
					string[] chunks = formString.Split(new char[] { ',', '=' });
					// Concatenation turns null into an empty string, so "%X%Y" plus "%Z" gives
					// "%X%Y%Z", and a short FMSC with no earlier fields leaves "" and yields an
					// empty ExtraFields array.
					fields = fields + (chunks.Length > 2 ? chunks[2].Trim('\"') : null);
				}
			}

			if (fields != null)
				format.ExtraFields = fields.Split(new char[] { '%' }, StringSplitOptions.RemoveEmptyEntries);

			return format;
		}
		#endregion
	}
}

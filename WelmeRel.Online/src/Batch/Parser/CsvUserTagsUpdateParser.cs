/*
 * Turns a CSV of user tag memberships into one BatchUpdateUserTagBag per tag column. The
 * lowercased header must include "username". Each header starting with "usertag" names a tag. For
 * every data row, each tag cell is read as a boolean and recorded against that row's username in
 * the tag's bag.
 */
using System.Collections.Generic;

using Privitix.Parsers;
using WelmeRel.Online.Batch.Bags;
using Privitix.Functional.Linq;

namespace WelmeRel.Online.Batch.Parser
{
	public class CsvUserTagsUpdateParser : CsvParser<BatchUpdateUserTagBag>
	{
		public CsvUserTagsUpdateParser(System.IO.Stream stream)
			: base(stream)
		{ }

        /// <summary>
        /// Cells matching these values, ignoring case, count as true. Anything else counts as
        /// false, including an empty cell.
        /// </summary>
        static List<string> _trueValues = new List<string> { "true", "yes", "1" };

		public override List<BatchUpdateUserTagBag> Parse()
		{
			var value = new List<BatchUpdateUserTagBag>();
			string[][] data = GetData();

			// first line contains the list of variables
			if (data.Length > 0)
            {
                if (data[0].Length > 0)
                {
                    var variables = data[0].ToList().ConvertAll(p => p.ToLowerInvariant());

                    // parse variables and create appripriate bags
			        Dictionary<string, BatchUpdateUserTagBag> tagRegister = m_createTagBags(variables);
					// The bags are added to the result before any rows are read. Later AddToTag
					// calls fill these same objects.
					value.AddRange(tagRegister.Values);

			        // check if username exist
			        var userNameIndex = variables.IndexOf("username");

			        // This check runs after tag columns are validated, so a bad tag header is
			        // reported before a missing username.
			        if (userNameIndex == -1)
				        throw new 
					        CsvParserException("No username found in CSV header; this is a required field");

			        // all the rest of the lines contains values for each variable
			        // check each line to see what values we have for tags and add to the 
			        // proper update bag
			        for (int i = 1; i < data.Length; ++i) {
				        string[] aValues = data[i];
                        if (aValues.Length == 0)
                            continue;

				        string strUsername = aValues[userNameIndex];
				        
				        // go through each variable and look for tag names;
				        for (int j = 0; j < variables.Count; ++j)
					        {
							    string tagName;
						        if (m_getTagName(variables[j], out tagName))
							        tagRegister[tagName].AddToTag(strUsername, m_parseBoolValue(aValues[j]));
					        }
			        }
               }
			}

			return value;
		}

		/// <summary>
		/// Creates one empty bag per tag column. Because the header was lowercased, "UserTag_VIP"
		/// and "usertag_vip" are counted as duplicates and rejected.
		/// </summary>
		private static Dictionary<string, BatchUpdateUserTagBag> m_createTagBags(IEnumerable<string> lstVariables)
		{
			var tagRegister = new Dictionary<string, BatchUpdateUserTagBag>();

			foreach (string var in lstVariables) {
                string tagName;
				if (m_getTagName(var, out tagName))
                {
					if (tagRegister.ContainsKey(tagName))
						throw new CsvParserException(
							string.Format("Duplicated {0} Tag", tagName));

							tagRegister[tagName] = new BatchUpdateUserTagBag(tagName);
				}
			}

			return tagRegister;
		}

		private static bool m_parseBoolValue(string strValue)
		{
			return _trueValues.Contains(strValue, System.StringComparer.InvariantCultureIgnoreCase);
		}

		/// <summary>
		/// Takes the text after the prefix plus one separator character, whatever that character
		/// is. For example, "usertag_vip" gives "vip". A bare "usertag" or "usertag_" throws
		/// instead of returning false.
		/// </summary>
		private static bool m_getTagName(string strField, out string tagName)
		{
			tagName = "";
			const string cPrefix = "usertag";
			if (strField.StartsWith(cPrefix, System.StringComparison.InvariantCultureIgnoreCase))
			{
                if (strField.Length <= cPrefix.Length + 1)
					throw new CsvParserException("User Tag requires a name");

                tagName = strField.Substring(cPrefix.Length + 1);
				return true;
			}

			return false;
		}

	}
}

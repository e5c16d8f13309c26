using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;

using Privitix.Serialization;

using NLog;

namespace Privitix.Localization { 
	/// <summary>
	/// Represent a timezone entry for a location based on glibc time zone descriptions.
	/// </summary>
	[Serialize]
	public struct ZoneDescription {
		/// <summary>
		/// As a struct, a default ZoneDescription has null in all three fields.
		/// </summary>
		string m_strCode;
		string m_strZoneInfoPath;
		string m_strComment;

		/// <summary>
		/// Construct a ZoneDescription from a string field deliminated with tabs containing its values.
		/// </summary>
		/// <example>
		/// <code lang="C#">
		/// ZoneDescription desc = ZoneDescription.Parse("AF\t+3431+06912\tAsia/Kabul"+"\tTime zone for Kabul");
		/// System.Diagnostics.Debug.WriteLine(string.Format("The time zone of {0} is {1}.",desc.Code,desc.ZonePath));
		/// </code>
		/// </example>
		/// <param name="strZoneDescription">String containing tab deliminated field</param>
		/// <returns></returns>
		public static ZoneDescription Parse(string strZoneDescription) {
			// Null input gives ArgumentException, while too few fields gives FormatException.
			if(strZoneDescription == null) throw new ArgumentException("Cannot parse ZoneDescription from null string");
			// Fields are tab separated. The second field holds coordinates and is never kept.
			string[] astrDesc = strZoneDescription.Split('\t');
			if(astrDesc.Length < 3) throw new FormatException(strZoneDescription + " was not in recognizable ZoneDescription format");
			// The comment is taken only when there are exactly four fields; with five or more it
			// is left empty. Example: "AF\t+3431+06912\tAsia/Kabul" gives Code "AF", ZonePath
			// "Asia/Kabul", Comment "".
			return new ZoneDescription(astrDesc[0],astrDesc[2],astrDesc.Length==4?astrDesc[3]:string.Empty);
		}

		/// <summary>
		/// Construct a zone description.
		/// </summary>
		/// <param name="strCode">The code for this zone offset.</param>
		/// <param name="strZoneInfoPath">The zone path (example Europe/Sweden).</param>
		/// <param name="strComment">Comments.</param>
		public ZoneDescription(string strCode, string strZoneInfoPath, string strComment) {
			m_strCode				= strCode;
			m_strZoneInfoPath		= strZoneInfoPath;
			m_strComment			= strComment; 
		}
		/// <summary>
		/// Get the code for this zone offset.
		/// </summary>
		[Serialize]
		public string Code { get { return m_strCode; } }

		/// <summary>
		/// Get the zone path (example Europe/Sweden).
		/// </summary>
		[Serialize]
		public string ZonePath { 
			get { return m_strZoneInfoPath; } 
		}

		/// <summary>
		/// Get the comment for this zone offset.
		/// </summary>
		[Serialize]
		public string Comment { 
			get { return m_strComment; } 
		}

		/// <summary>
		/// Get string description of ZoneDescription.
		/// </summary>
		/// <returns>String description.</returns>
		public override string ToString() {
			return string.Format("{0}, {1}",Code,ZonePath);
		}
	}
	
	/// <summary>
	/// Represent a list of public time zone descriptions retrieved from the glibc repository.
	/// </summary>
	[Serialize]
	public class ZoneTab {
		List<ZoneDescription> m_zoneDesc;

		/// <summary>
		/// Construct a list of zone descriptions from a zone.tab file.
		/// </summary> 
		/// <remarks>The zone.tab file are in glibc source codes, with /usr/share/zoneinfo having symbolic links to all of the actual zones zic files.
		///	Attempt to make use of this as much as possible instead of manually compiling a list like this (which is by the way already obsoleted by zic 2006b).
		/// </remarks>
		/// <example>
		/// <code lang="C#">
		/// using (FileStream fs = new FileStream("/usr/share/zoneinfo/zone.tab", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
		///		ZoneTab zonetab = new ZoneTab(fs);
		///		var query = from ZoneDescription z in zonetab.Zones where Regex.IsMatch(z.ZonePath, @"(America/\w{3})|(Europe/\w{3})")
		///					select z;
		///		foreach(ZoneDescription z in query) {
		///			System.Diagnostics.Debug.WriteLine(z);
		///		}
		/// }
		/// </code>
		/// </example>
		/// <param name="stream">FileStream containing a real file.</param>
		public ZoneTab(Stream stream) {
			try {
				m_zoneDesc = new List<ZoneDescription>();
				// Disposing the reader also closes the caller's stream. Non-ASCII bytes are read
				// as '?'.
				using (var r = new StreamReader(stream, Encoding.ASCII)) {
					string strLine;
					while ((strLine = r.ReadLine()) != null) {
						// Only lines starting with '#' are skipped. A blank line fails Parse and
						// is logged, not added.
						if(strLine.StartsWith("#") == false) {
							try {
								m_zoneDesc.Add(ZoneDescription.Parse(strLine));					
							} catch(Exception) {
								// A bad line is logged and dropped, so one malformed entry does
								// not lose the rest of the file.
								m_nlog.Error("Could not parse zonetab zonedescription. Line = {0}",strLine);
							}
						}				
					}
				}
				// Sorted by ZonePath with culture-sensitive comparison, so Zones is in zone path
				// order, not file order.
				m_zoneDesc.Sort(delegate(ZoneDescription a,ZoneDescription b) { return a.ZonePath.CompareTo(b.ZonePath); });
			} catch(IOException) {
				// Any IOException while reading, not only a missing file, surfaces as
				// FileNotFoundException without the original exception.
				throw new FileNotFoundException("Could not find zone.tab");
			}
		}	

		/// <summary>
		/// Get a collection of zone descriptions.
		/// </summary> 
		/// <remarks>
		///		You can use lambda queries on the collection using this technique
		///		<code lang="C#">
		///		using (FileStream fs = new FileStream("/usr/share/zoneinfo/zone.tab", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
		///			ZoneTab zonetab = new ZoneTab(fs);
		///			var query = from ZoneDescription z in zonetab.Zones where Regex.IsMatch(z.ZonePath, @"(America/\w{3})|(Europe/\w{3})")
		///						select z;
		///			foreach(ZoneDescription z in query) {
		///				System.Diagnostics.Debug.WriteLine(z);
		///			}
		///		}
		///		</code>
		///	</remarks>
		[Serialize]
		public ReadOnlyCollection<ZoneDescription> Zones { 
			// Returns a read-only view over the internal list, not a copy.
			get { return m_zoneDesc.AsReadOnly();}
		}
		private static readonly Logger m_nlog = LogManager.GetCurrentClassLogger();			
	}
}

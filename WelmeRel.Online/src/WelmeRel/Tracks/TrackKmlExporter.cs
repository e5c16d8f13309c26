/*
 * Writes loaded tracks to a stream as KML, one line per track built from the valid track points of
 * its messages. When Load() received no label, marker, draw-if field or fields, Export() streams a
 * plain document through an XmlWriter. Otherwise it builds a DOM that also holds per-point
 * placemarks with labels, coloured markers and record descriptions. Load() must run first, because
 * both the filter options and the base-class data it loads drive GetTrackInfos, GetMessageData and
 * Fields.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Privitix.Directory;

namespace WelmeRel.Tracks
{
	public class TrackKmlExporter : TrackExporter
	{
		/// <summary>
		/// Two normal styles and two highlight styles at scale 1.2; the style maps "r" and "g" pair
		/// them, and point markers refer to "#r" or "#g".
		/// </summary>
		private static readonly string BoolIconStyleXml =
			"<Style id='sr'>\r\n"
			+ "<IconStyle><Icon><href>http://maps.google.com/mapfiles/kml/paddle/red-circle.png</href></Icon></IconStyle>\r\n"
			+ "<ListStyle><ItemIcon><href>http://maps.google.com/mapfiles/kml/paddle/red-circle-lv.png</href></ItemIcon></ListStyle>\r\n"
			+ "</Style>\r\n"
			+ "<Style id='sg'><IconStyle><Icon>\t<href>http://maps.google.com/mapfiles/kml/paddle/grn-circle.png</href></Icon></IconStyle>\r\n"
			+ "<ListStyle><ItemIcon><href>http://maps.google.com/mapfiles/kml/paddle/grn-circle-lv.png</href></ItemIcon></ListStyle>\r\n"
			+ "</Style>\r\n"
			+ "<StyleMap id='r'><Pair><key>normal</key><styleUrl>#sr</styleUrl></Pair><Pair><key>highlight</key><styleUrl>#hr</styleUrl></Pair></StyleMap>\r\n"
			+ "<StyleMap id='g'><Pair><key>normal</key>\t<styleUrl>#sg</styleUrl></Pair><Pair><key>highlight</key><styleUrl>#hg</styleUrl></Pair></StyleMap>\r\n"
			+ "<Style id='hr'>\r\n"
			+ "<IconStyle><scale>1.2</scale><Icon><href>http://maps.google.com/mapfiles/kml/paddle/red-circle.png</href></Icon></IconStyle>\r\n"
			+ "<ListStyle><ItemIcon><href>http://maps.google.com/mapfiles/kml/paddle/red-circle-lv.png</href></ItemIcon></ListStyle>\r\n"
			+ "</Style>\r\n"
			+ "<Style id='hg'>\r\n"
			+ "<IconStyle><scale>1.2</scale><Icon><href>http://maps.google.com/mapfiles/kml/paddle/grn-circle.png</href></Icon></IconStyle>\r\n"
			+ "<ListStyle><ItemIcon><href>http://maps.google.com/mapfiles/kml/paddle/grn-circle-lv.png</href></ItemIcon></ListStyle>\r\n"
			+ "</Style>";

		public TrackKmlExporter(Tracks.ITrackInfoReader trackInfoReader, Online.Message.IGateMessageReader messageReader)
			: base(trackInfoReader, messageReader)
		{
		}

		/// <summary>
		/// Null selects the plain streaming export; only Load() sets it.
		/// </summary>
		private Format m_format = null;

		/// <summary>
		/// Options for per-point output. An empty LabelField or BoolMarkerField turns that feature
		/// off, and an empty DrawIfField draws every valid point.
		/// </summary>
		class Format
		{
			internal Format(string label, string marker, string drawIfField, bool drawIfValue, int drawIfCount)
			{
				LabelField = label;
				BoolMarkerField = marker;
				DrawIfField = drawIfField;
				DrawIfValue = drawIfValue;
				DrawIfCount = drawIfCount;
			}

			internal string LabelField { get; set; }
			internal string BoolMarkerField { get; set; }
			internal string DrawIfField { get; set; }
			internal bool DrawIfValue { get; set; }
			internal int DrawIfCount { get; set; }
		}

		public override void Export(Stream stream)
		{
			// Any format set by Load() switches the whole export to the DOM path.
			if (m_format != null)
			{
				ExportWithKmlFilters(stream);
				return;
			}

			// Disposing these writers also closes the caller's stream.
			using (TextWriter writer = new StreamWriter(stream))
            {
                using (XmlWriter xmlWriter = new XmlTextWriter(writer))
                {
                    // Reused for every track and emptied after each coordinates element.
                    StringBuilder sb = new StringBuilder();
                    ExporterEventArgs e = new ExporterEventArgs(0);

                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("kml", "http://earth.google.com/kml/2.1");
                    xmlWriter.WriteStartElement("Document");

                    // One Placemark with one LineString per track; its ID attribute is the track
                    // id.
                    foreach (TrackInfoBag tib in GetTrackInfos())
                    {
                        int iTrackInfoId = tib.ID;                         

                        xmlWriter.WriteStartElement("Placemark");
                        xmlWriter.WriteStartElement("LineString");
                        xmlWriter.WriteAttributeString("ID", iTrackInfoId.ToString());
                        xmlWriter.WriteStartElement("extrude");
                        xmlWriter.WriteString("0");
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteStartElement("tessellate");
                        xmlWriter.WriteString("0");
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteStartElement("altitudeMode");
                        xmlWriter.WriteString("clampToGround");
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteStartElement("coordinates");

                        foreach (Online.Message.GateMessage msg in GetMessageData(iTrackInfoId, tib.OwnerId))
                        {
                            if (msg.TrackPoint != null && msg.TrackPoint.Valid)
                            {
                                Privitix.Geo.TrackPoint tp = msg.TrackPoint;
                                // KML puts longitude first. Example: 10.5, 59.9, 0 becomes
                                // "10.500000,59.900000,0.000000 ", with a trailing space
                                // separating the points.
                                sb.AppendFormat(TrackDataFormat, "{0:N6},{1:N6},{2:N6} ", tp.Position.Longitude, tp.Position.Latitude, tp.Position.Altitude);
                            }
                        }

                        xmlWriter.WriteString(sb.ToString());
                        sb.Length = 0;

                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();

                        // Fired once per track, always with the same event args.
                        OnChunkExported(e);
                    }
				    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
				}
			}
		}

		/// <summary>
		/// Builds the whole document in memory and then saves it. It needs m_format to be non-null,
		/// so calling it without a format from Load() throws NullReferenceException.
		/// </summary>
		public void ExportWithKmlFilters(Stream stream)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement kmlEl = doc.CreateElement("kml");
			doc.AppendChild(kmlEl);

			m_appendAttribute(kmlEl, "xmlns", "http://earth.google.com/kml/2.1");

			XmlElement docEl = doc.CreateElement("Document");
			kmlEl.AppendChild(docEl);

			if (!String.IsNullOrEmpty(m_format.BoolMarkerField))
			{
				// Replaces the Document's content, so it must run before any track folder is
				// appended.
				docEl.InnerXml = BoolIconStyleXml;
			}

			foreach (TrackInfoBag tib in GetTrackInfos())
			{
				XmlElement folder = doc.CreateElement("Folder");
				docEl.AppendChild(folder);
				m_appendValueElement(folder, "name", "Track");

				XmlElement placemarkLs = doc.CreateElement("Placemark");
				folder.AppendChild(placemarkLs);

				XmlElement ls = doc.CreateElement("LineString");
				placemarkLs.AppendChild(ls);
				m_appendAttribute(ls, "ID", "" + tib.ID);
				m_appendValueElement(ls, "extrude", "0");
				m_appendValueElement(ls, "tesselate", "0");
				m_appendValueElement(ls, "altitudeMode", "clampToGround");
				StringBuilder coords = new StringBuilder();

				XmlElement pointsFolderEl = null;
				// True when only DrawIfField was given; then no Points folder is made, and points
				// only feed the line.
				bool bHasNoFilters = String.IsNullOrEmpty(m_format.LabelField) && String.IsNullOrEmpty(m_format.BoolMarkerField) && this.Fields.Length == 0;
				if (!bHasNoFilters)
				{
					pointsFolderEl = doc.CreateElement("Folder");
					// Each track's Points folder sits beside its Track folder under Document, not
					// inside it.
					docEl.AppendChild(pointsFolderEl);
					m_appendValueElement(pointsFolderEl, "name", "Points");
				}

				// Counts consecutive matching points. Example: DrawIfCount 3 draws the 3rd, 6th
				// and so on; a non-matching point resets the count. A count of 0 or 1 draws every
				// match.
				int drawCounter = 0;
				int drawCount = m_format.DrawIfCount;
				foreach (Online.Message.GateMessage msg in GetMessageData(tib.ID, tib.OwnerId))
				{
					// Messages without a valid track point are left out of the line and the points.
					if (msg.TrackPoint == null || !msg.TrackPoint.Valid)
						continue;

					// Every other message goes into the line, including those later skipped as points.
					// Invariant culture keeps '.' as the decimal separator whatever the session
					// locale is.
					coords.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:N6},{1:N6},{2:N6} ", msg.TrackPoint.Position.Longitude, msg.TrackPoint.Position.Latitude, msg.TrackPoint.Position.Altitude);

					if (bHasNoFilters)
						continue;

					// Without a draw-if field, every valid point gets a marker.
					if (!String.IsNullOrEmpty(m_format.DrawIfField))
					{
						var maybeDrawIf = msg.GetRecord(m_format.DrawIfField);
						// A missing record counts as false. DrawIfValue true skips points unless
						// the record is true, and false skips points whose record is true. Record
						// data must be a boxed bool or the cast throws.
						bool doSkip = ((m_format.DrawIfValue && !(maybeDrawIf != null && (bool)maybeDrawIf.RecordData.Data)) || (!m_format.DrawIfValue && maybeDrawIf != null && (bool)maybeDrawIf.RecordData.Data));
						if (doSkip)
						{
							drawCounter = 0;
							continue;
						}

						if (++drawCounter < drawCount)
						{
							continue;
						}

						drawCounter = 0;
					}

					XmlElement markerEl = doc.CreateElement("Placemark");
					pointsFolderEl.AppendChild(markerEl);

					if (!String.IsNullOrEmpty(m_format.LabelField))
					{
						var maybeLabel = msg.GetRecord(m_format.LabelField);
						if (maybeLabel != null)
						{
							string label = m_getLocalizedRecordValue(maybeLabel);
							// A point without the label record gets no name.
							m_appendValueElement(markerEl, "name", label);
						}
					}

					if (!String.IsNullOrEmpty(m_format.BoolMarkerField))
					{
						var maybeMarker = msg.GetRecord(m_format.BoolMarkerField);
						bool isMarker = (maybeMarker != null && (bool)maybeMarker.RecordData.Data);
						// True gives the green map "#g"; false or a missing record gives the red
						// "#r".
						m_appendValueElement(markerEl, "styleUrl", (isMarker ? "#g" : "#r"));
					}

					StringBuilder sb = new StringBuilder();
					// Lists only records whose field name is in Fields, in the message's record
					// order.
					foreach (var each in msg.Records)
					{
						if (Array.IndexOf(this.Fields, each.Field.Name) == -1)
							continue;
						string val = m_getLocalizedRecordValue(each);
						// A bool whose localized text is neither "true" nor "false" is written
						// alone, for example "Yes"; other records become "Name=value", one per
						// line.
						if (each.RecordData.DataType == typeof(bool) && !(String.Compare(val.ToLower(), "true") == 0) && !(String.Compare(val.ToLower(), "false") == 0))
						{
							sb.Append(val + "\r\n");
							continue;
						}
						string rec = String.Format("{0}={1}\r\n", each.Field.Name, val);
						sb.Append(rec);
					}
					m_appendValueElement(markerEl, "description", sb.ToString());

					XmlElement pointEl = doc.CreateElement("Point");
					markerEl.AppendChild(pointEl);
					// Same invariant format as the line, without the trailing space.
					m_appendValueElement(pointEl, "coordinates", String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:N6},{1:N6},{2:N6}", msg.TrackPoint.Position.Longitude, msg.TrackPoint.Position.Latitude, msg.TrackPoint.Position.Altitude));
				}
				// Holds every valid point of the track, including points that got no marker.
				m_appendValueElement(ls, "coordinates", coords.ToString());
			}

			doc.Save(stream);
		}

		static string m_getLocalizedRecordValue(Online.Message.GateMessageRecord rec)
		{
			// The raw value is first formatted with the invariant culture, then localized by the
			// current session's locale using the field's key and data type.
			return Session.CurrentSession.Locale.LocalizeValue(
					rec.Field.LocaleKey,
					String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", rec.RecordData.Data),
					rec.RecordData.DataType);
		}

		XmlAttribute m_appendAttribute(XmlElement element, string name, string value)
		{
			XmlAttribute retval = element.OwnerDocument.CreateAttribute(name);
			retval.Value = value;
			element.Attributes.Append(retval);

			return retval;
		}

		XmlElement m_appendValueElement(XmlElement element, string name, string value)
		{
			XmlElement retval = element.OwnerDocument.CreateElement(name);
			// InnerText escapes markup characters in the value.
			retval.InnerText = value;
			element.AppendChild(retval);
			return retval;
		}

		public void Load(int[] arrTrackInfoId, DateTime utcFrom, DateTime utcTo, double? speedFilterFrom, double? speedFilterTo, double? altFilterFrom, double? altFilterTo, string[] fields,
			string label, string marker, string drawIfField, bool drawIfValue, int drawIfCount)
		{
			base.Load(arrTrackInfoId, utcFrom, utcTo, speedFilterFrom, speedFilterTo, altFilterFrom, altFilterTo, fields);

			// Null strings concatenate as empty, so only a non-empty option or at least one field
			// creates a Format; a null fields array throws. Without options, any earlier format is
			// kept.
			if (!String.IsNullOrEmpty(label + marker + drawIfField) || fields.Length != 0)
			{
				m_format = new Format(label, marker, drawIfField, drawIfValue, drawIfCount);
			}

		}

	}
}

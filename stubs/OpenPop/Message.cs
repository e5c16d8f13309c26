// Stand-in for OpenPop.Mime.Message of OpenPop.NET (not served by NuGet); written for this project from its callers
// (WelmeRel.Pop PopMessageProvider), not from the original source. Holds a raw RFC 822 / MIME message as the
// POP3 server sent it: Save writes it to a file, ToMailMessage turns it into a System.Net.Mail.MailMessage (header
// fields with RFC 2047 encoded words, the text body (text/plain before text/html) and the other parts as
// attachments; quoted-printable and base64 decoded, charsets applied).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;

namespace OpenPop.Mime
{
	public class Message
	{
		private static readonly Encoding s_latin1 = Encoding.GetEncoding("iso-8859-1");
		private static readonly Regex s_regexEncodedWord = new Regex(@"=\?([^?]+)\?([BbQq])\?([^?]*)\?=", RegexOptions.Compiled);

		private byte[] m_arrRaw;

		public Message(byte[] arrRawMessage)
		{
			if (arrRawMessage == null)
			{
				throw new ArgumentNullException("arrRawMessage");
			}
			m_arrRaw = arrRawMessage;
		}

		/// <summary>
		/// The message as the server sent it.
		/// </summary>
		public byte[] RawMessage
		{
			get { return m_arrRaw; }
		}

		/// <summary>
		/// Writes the raw message to the file (replacing it).
		/// </summary>
		public void Save(FileInfo file)
		{
			File.WriteAllBytes(file.FullName, m_arrRaw);
		}

		public MailMessage ToMailMessage()
		{
			MailMessage mail = new MailMessage();
			Part part = new Part(s_latin1.GetString(m_arrRaw));

			string strFrom = part.GetHeader("From");
			if (!string.IsNullOrEmpty(strFrom))
			{
				MailAddress from = m_ParseAddress(strFrom);
				if (from != null)
				{
					mail.From = from;
				}
			}
			m_AddAddresses(mail.To, part.GetHeader("To"));
			m_AddAddresses(mail.CC, part.GetHeader("Cc"));
			m_AddAddresses(mail.ReplyToList, part.GetHeader("Reply-To"));

			string strSubject = part.GetHeader("Subject");
			mail.Subject = strSubject != null ? DecodeHeader(strSubject).Replace("\r", "").Replace("\n", "") : string.Empty;

			foreach (KeyValuePair<string, string> header in part.Headers)
			{
				try
				{
					mail.Headers.Add(header.Key, DecodeHeader(header.Value));
				}
				catch (ArgumentException)
				{
					// a header name that MailMessage does not take
				}
			}

			Part textPart = part.FindText("text/plain") ?? part.FindText("text/html");
			if (textPart != null)
			{
				mail.Body = textPart.DecodeText();
				mail.IsBodyHtml = textPart.MediaType == "text/html";
				mail.BodyEncoding = Encoding.UTF8;
			}

			foreach (Part attachmentPart in part.Leaves())
			{
				if (attachmentPart != textPart && !attachmentPart.MediaType.StartsWith("multipart/", StringComparison.Ordinal))
				{
					string strName = attachmentPart.FileName ?? "attachment";
					Attachment attachment = new Attachment(new MemoryStream(attachmentPart.DecodeBytes()), strName, attachmentPart.MediaType);
					mail.Attachments.Add(attachment);
				}
			}

			return mail;
		}

		private static void m_AddAddresses(MailAddressCollection collection, string strAddresses)
		{
			if (string.IsNullOrEmpty(strAddresses))
			{
				return;
			}
			foreach (string strAddress in m_SplitAddresses(strAddresses))
			{
				MailAddress address = m_ParseAddress(strAddress);
				if (address != null)
				{
					collection.Add(address);
				}
			}
		}

		/// <summary>
		/// Splits an address list at commas that are outside quotes and angle brackets.
		/// </summary>
		private static IEnumerable<string> m_SplitAddresses(string strAddresses)
		{
			StringBuilder sb = new StringBuilder();
			bool bQuoted = false;
			int iAngle = 0;
			foreach (char c in strAddresses)
			{
				if (c == '"') bQuoted = !bQuoted;
				else if (c == '<' && !bQuoted) iAngle++;
				else if (c == '>' && !bQuoted && iAngle > 0) iAngle--;

				if (c == ',' && !bQuoted && iAngle == 0)
				{
					yield return sb.ToString();
					sb.Length = 0;
				}
				else
				{
					sb.Append(c);
				}
			}
			if (sb.ToString().Trim().Length > 0)
			{
				yield return sb.ToString();
			}
		}

		private static MailAddress m_ParseAddress(string strAddress)
		{
			string str = DecodeHeader(strAddress).Trim();
			if (str.Length == 0)
			{
				return null;
			}
			try
			{
				return new MailAddress(str);
			}
			catch (FormatException)
			{
				// "Name <address>" with characters MailAddress does not take in the name
				Match match = Regex.Match(str, @"<([^>]+)>");
				if (match.Success)
				{
					try
					{
						return new MailAddress(match.Groups[1].Value.Trim(), str.Substring(0, match.Index).Trim().Trim('"'));
					}
					catch (FormatException)
					{
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Decodes the RFC 2047 encoded words (=?charset?B|Q?text?=) of a header value.
		/// </summary>
		public static string DecodeHeader(string strValue)
		{
			if (strValue == null)
			{
				return null;
			}
			// white space between two encoded words is dropped
			strValue = Regex.Replace(strValue, @"(\?=)\s+(=\?)", "$1$2");
			return s_regexEncodedWord.Replace(strValue, delegate(Match match)
			{
				try
				{
					Encoding encoding = m_GetEncoding(match.Groups[1].Value);
					byte[] arrBytes;
					if (match.Groups[2].Value.ToUpperInvariant() == "B")
					{
						arrBytes = Convert.FromBase64String(match.Groups[3].Value);
					}
					else
					{
						arrBytes = DecodeQuotedPrintable(match.Groups[3].Value.Replace('_', ' '));
					}
					return encoding.GetString(arrBytes);
				}
				catch (FormatException)
				{
					return match.Value;
				}
			});
		}

		/// <summary>
		/// Decodes quoted-printable text (RFC 2045) given as one byte a character.
		/// </summary>
		public static byte[] DecodeQuotedPrintable(string strText)
		{
			MemoryStream ms = new MemoryStream();
			for (int i = 0; i < strText.Length; i++)
			{
				char c = strText[i];
				if (c == '=')
				{
					if (i + 2 < strText.Length && strText[i + 1] == '\r' && strText[i + 2] == '\n')
					{
						// soft line break
						i += 2;
						continue;
					}
					if (i + 1 < strText.Length && strText[i + 1] == '\n')
					{
						i += 1;
						continue;
					}
					int iValue;
					if (i + 2 < strText.Length &&
						int.TryParse(strText.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out iValue))
					{
						ms.WriteByte((byte)iValue);
						i += 2;
						continue;
					}
				}
				ms.WriteByte((byte)c);
			}
			return ms.ToArray();
		}

		private static Encoding m_GetEncoding(string strCharset)
		{
			if (string.IsNullOrEmpty(strCharset))
			{
				return s_latin1;
			}
			try
			{
				return Encoding.GetEncoding(strCharset.Trim('"', ' '));
			}
			catch (ArgumentException)
			{
				return s_latin1;
			}
		}

		/// <summary>
		/// One MIME entity: its header fields and body (text held one byte a character), and for
		/// multipart entities the parts.
		/// </summary>
		private class Part
		{
			private List<KeyValuePair<string, string>> m_listHeaders = new List<KeyValuePair<string, string>>();
			private string m_strBody = string.Empty;
			private List<Part> m_listParts = new List<Part>();
			private string m_strMediaType = "text/plain";
			private Dictionary<string, string> m_dicTypeParameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			public Part(string strEntity)
			{
				// Header fields end at the first empty line
				int iHeaderEnd = strEntity.IndexOf("\r\n\r\n", StringComparison.Ordinal);
				int iBodyStart = iHeaderEnd + 4;
				if (iHeaderEnd == -1)
				{
					iHeaderEnd = strEntity.IndexOf("\n\n", StringComparison.Ordinal);
					iBodyStart = iHeaderEnd + 2;
				}
				string strHeader = iHeaderEnd == -1 ? strEntity : strEntity.Substring(0, iHeaderEnd);
				m_strBody = iHeaderEnd == -1 ? string.Empty : strEntity.Substring(iBodyStart);

				foreach (string strLine in Regex.Split(strHeader, @"\r?\n"))
				{
					if (strLine.Length > 0 && (strLine[0] == ' ' || strLine[0] == '\t') && m_listHeaders.Count > 0)
					{
						// folded continuation of the previous field
						KeyValuePair<string, string> last = m_listHeaders[m_listHeaders.Count - 1];
						m_listHeaders[m_listHeaders.Count - 1] = new KeyValuePair<string, string>(last.Key, last.Value + " " + strLine.Trim());
					}
					else
					{
						int iColon = strLine.IndexOf(':');
						if (iColon > 0)
						{
							m_listHeaders.Add(new KeyValuePair<string, string>(strLine.Substring(0, iColon).Trim(), strLine.Substring(iColon + 1).Trim()));
						}
					}
				}

				string strContentType = GetHeader("Content-Type");
				if (!string.IsNullOrEmpty(strContentType))
				{
					string[] arrParams = strContentType.Split(';');
					m_strMediaType = arrParams[0].Trim().ToLowerInvariant();
					for (int i = 1; i < arrParams.Length; i++)
					{
						int iEquals = arrParams[i].IndexOf('=');
						if (iEquals > 0)
						{
							m_dicTypeParameters[arrParams[i].Substring(0, iEquals).Trim()] = arrParams[i].Substring(iEquals + 1).Trim().Trim('"');
						}
					}
				}

				string strBoundary;
				if (m_strMediaType.StartsWith("multipart/", StringComparison.Ordinal) && m_dicTypeParameters.TryGetValue("boundary", out strBoundary))
				{
					string strDelimiter = "--" + strBoundary;
					string[] arrSections = m_strBody.Split(new string[] { strDelimiter }, StringSplitOptions.None);
					// the text before the first delimiter is the preamble; "--" after the last one ends the parts
					for (int i = 1; i < arrSections.Length; i++)
					{
						string strSection = arrSections[i];
						if (strSection.StartsWith("--", StringComparison.Ordinal))
						{
							break;
						}
						strSection = Regex.Replace(strSection, @"^[ \t]*\r?\n", "");
						if (strSection.EndsWith("\r\n", StringComparison.Ordinal))
						{
							strSection = strSection.Substring(0, strSection.Length - 2);
						}
						m_listParts.Add(new Part(strSection));
					}
				}
			}

			public IEnumerable<KeyValuePair<string, string>> Headers
			{
				get { return m_listHeaders; }
			}

			public string MediaType
			{
				get { return m_strMediaType; }
			}

			public string FileName
			{
				get
				{
					string strName;
					string strDisposition = GetHeader("Content-Disposition");
					if (strDisposition != null)
					{
						Match match = Regex.Match(strDisposition, "filename\\s*=\\s*\"?([^\";]+)\"?", RegexOptions.IgnoreCase);
						if (match.Success)
						{
							return DecodeHeader(match.Groups[1].Value.Trim());
						}
					}
					return m_dicTypeParameters.TryGetValue("name", out strName) ? DecodeHeader(strName) : null;
				}
			}

			public string GetHeader(string strName)
			{
				foreach (KeyValuePair<string, string> header in m_listHeaders)
				{
					if (string.Compare(header.Key, strName, StringComparison.OrdinalIgnoreCase) == 0)
					{
						return header.Value;
					}
				}
				return null;
			}

			/// <summary>
			/// This part and every part below it that is not multipart, depth first.
			/// </summary>
			public IEnumerable<Part> Leaves()
			{
				if (m_listParts.Count == 0)
				{
					yield return this;
				}
				foreach (Part part in m_listParts)
				{
					foreach (Part leaf in part.Leaves())
					{
						yield return leaf;
					}
				}
			}

			/// <summary>
			/// The first part of the media type that is not an attachment, or null.
			/// </summary>
			public Part FindText(string strMediaType)
			{
				foreach (Part part in Leaves())
				{
					string strDisposition = part.GetHeader("Content-Disposition");
					bool bAttachment = strDisposition != null && strDisposition.Trim().StartsWith("attachment", StringComparison.OrdinalIgnoreCase);
					if (part.MediaType == strMediaType && !bAttachment)
					{
						return part;
					}
				}
				return null;
			}

			public byte[] DecodeBytes()
			{
				string strEncoding = (GetHeader("Content-Transfer-Encoding") ?? string.Empty).Trim().ToLowerInvariant();
				if (strEncoding == "base64")
				{
					try
					{
						return Convert.FromBase64String(Regex.Replace(m_strBody, @"\s", ""));
					}
					catch (FormatException)
					{
						return s_latin1.GetBytes(m_strBody);
					}
				}
				if (strEncoding == "quoted-printable")
				{
					return DecodeQuotedPrintable(m_strBody);
				}
				return s_latin1.GetBytes(m_strBody);
			}

			public string DecodeText()
			{
				string strCharset;
				m_dicTypeParameters.TryGetValue("charset", out strCharset);
				return m_GetEncoding(strCharset).GetString(DecodeBytes());
			}
		}
	}
}

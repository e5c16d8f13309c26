/*
 * Parses a multipart/form-data body into named text parameters and uploaded files. TryParse reads
 * the whole stream into bytes and decodes it as text with the given encoding to find parts and
 * headers. For files, it maps the text position back to a byte offset, so contents are copied from
 * the raw bytes rather than the decoded text. Any exception is logged and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Privitix.DAO;
using NLog;
using System.Text.RegularExpressions;

namespace Privitix.Web
{
	public class HttpMultipartFormParser
	{
		/// <summary>
		/// Stores a parsed HTTP form
		/// </summary>
		public class HttpForm
		{
			public class HttpFile
			{
				public string ContentType
				{
					get;
					set;
				}

				public string Filename
				{
					get;
					set;
				}

				public byte[] FileContents
				{
					get;
					set;
				}
			}

			public IDictionary<string, string> Parameters = new Dictionary<string, string>();
			public List<HttpFile> Files = new List<HttpFile>();
		}

		/// <summary>
		/// The boundary is everything before the first CRLF, including its leading dashes. A body
		/// without any CRLF throws here and yields false. The method returns true only when at
		/// least one file or parameter was found, and form is never null on return.
		/// </summary>
		public static bool TryParse(Stream stream, Encoding encoding, out HttpForm form)
		{
			string strContent = null;
			form = new HttpForm();

			try
			{

				byte[] inData = ReadStream(stream);
				strContent = encoding.GetString(inData);

				string boundary = strContent.Substring(0, strContent.IndexOf("\r\n"));
				string[] sections = strContent.Split(new string[] { boundary }, StringSplitOptions.RemoveEmptyEntries);

				foreach (string section in sections)
				{
					if (section.Contains("Content-Disposition"))
					{
						string strGetAttributeName = ReadFormAttribute(section, "name");
						string strFileName = ReadFormAttribute(section, "filename");

						// File
						if (!string.IsNullOrEmpty(strFileName))
						{
							HttpForm.HttpFile file = new HttpForm.HttpFile();

							// This regex runs on the whole body, starting at this section, so each
							// file part picks up its own Content-Type header.
							Regex regFileBin = new Regex(@"(?<=Content\-Type:)(.*?)(?=\r\n\r\n)");

							Match fileMatch = regFileBin.Match(strContent, strContent.IndexOf(section, StringComparison.Ordinal));

							if (fileMatch.Success)
							{
								file.ContentType = fileMatch.Value.Trim();
								file.Filename = strFileName;

								// Byte offsets are computed from the encoded length of the text
								// before the file contents.
								int startIndex = encoding.GetByteCount(strContent.Substring(0, fileMatch.Index + fileMatch.Length + "\r\n\r\n".Length));

								byte[] endBoundary = encoding.GetBytes("\r\n" + boundary);

								// The contents end where CRLF plus the boundary next appears in
								// the raw bytes. If it is not found, endIndex is -1, the length
								// goes negative, the copy throws and the catch returns false.
								int endIndex = IndexOf(inData, endBoundary, startIndex);

								int contentLength = endIndex - startIndex;

								byte[] fileContents = new byte[contentLength];
								System.Buffer.BlockCopy(inData, startIndex, fileContents, 0, contentLength);
								file.FileContents = fileContents;

								form.Files.Add(file);
							}

						}
						// Normal attribute
						else if (!string.IsNullOrEmpty(strGetAttributeName) && strGetAttributeName.Trim() != string.Empty)
						{
							// The value is assumed to start after the blank line that ends the
							// section headers.
							int startIndex = section.IndexOf("\r\n\r\n", StringComparison.Ordinal) + "\r\n\r\n".Length;
							// Trailing CR and LF characters are removed, then surrounding
							// whitespace. A repeated field name keeps only its last value.
							form.Parameters[strGetAttributeName] = section.Substring(startIndex).TrimEnd("\r\n".ToCharArray()).Trim();
						}
					}
				}

				return form.Files.Count > 0 || form.Parameters.Count > 0;
			}
			catch (Exception ex)
			{
				LogManager.GetCurrentClassLogger().Error("Failed to parse HTML Form. Content: {0}", strContent);
				LogManager.GetCurrentClassLogger().ErrorException(ex.GetType().ToString(), ex);
				return false;
			}
		}

		private static byte[] ReadStream(Stream input)
		{
			// Copies from the stream's current position to its end in 16 KB chunks.
			byte[] buffer = new byte[16 * 1024];
			using (MemoryStream ms = new MemoryStream())
			{
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					ms.Write(buffer, 0, read);
				}
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Returns the start of the first occurrence of match in data at or after index, or -1;
		/// null data or an empty match also give -1. After a partial match fails, the mismatched
		/// byte is tried again as a fresh start.
		/// </summary>
		private static int IndexOf(byte[] data, byte[] match, int index)
		{
			if (data == null) return -1;
			if (match == null || match.Length == 0) return -1;

			int i = 0;

			for (int j = index; j < data.Length; j++)
			{
				if (data[j] == match[i])
				{
					if (++i == match.Length)
						return j - match.Length + 1;
				}
				else
				{
					if (i > 0) j--;
					i = 0;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the trimmed text between the first attr=" and the next quote, or empty when it
		/// is missing or unterminated. Example: in form-data; name="f"; filename="a.txt",
		/// "filename" gives a.txt.
		/// </summary>
		private static string ReadFormAttribute(string strFormLine, string strAttributeName)
		{
			int iStartIndex = -1;

			if (string.IsNullOrEmpty(strFormLine) || string.IsNullOrEmpty(strAttributeName)) return string.Empty;

			string strFind = strAttributeName + "=\"";
			int iIndex = strFormLine.IndexOf(strFind);

			int iEndQuoteIndex;
			if (iIndex > -1 && (iEndQuoteIndex = strFormLine.IndexOf('"', iIndex + strFind.Length)) > -1)
			{
				iStartIndex = iIndex + strFind.Length;
				return strFormLine.Substring(iStartIndex, iEndQuoteIndex - iStartIndex).Trim();
			}
			else return string.Empty;
		}
	}
}

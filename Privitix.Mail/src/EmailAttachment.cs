/*
 * Holds one attachment's bytes, MIME type and file name for MailSender.SendMail; values are stored
 * as given, and the byte array is shared, not copied.
 */
namespace Privitix.Mail
{
  public class EmailAttachment
  {
    private byte[] m_arrRawData;
    private string m_strMimeType;
    private string m_strFilename;

    public EmailAttachment(byte[] arrData, string strMime, string strFilename)
    {
      m_arrRawData = arrData;
      m_strMimeType = strMime;
      m_strFilename = strFilename;
    }

    public string Filename
    {
      get { return m_strFilename; }
    }

    public string MimeType
    {
      get { return m_strMimeType; }
    }

    public byte[] RawData
    {
      get { return m_arrRawData; }
    }
  }
}

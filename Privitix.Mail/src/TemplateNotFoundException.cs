/*
 * Thrown when a template's directory is missing or its file fails to load.
 */
namespace Privitix.Mail
{
  public class TemplateNotFoundException : MailException
  {
    public TemplateNotFoundException(string strMessage)
      : base(strMessage)
    { }
  }
}

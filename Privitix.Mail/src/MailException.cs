/*
 * Wraps MailSender's send failures; the message-only constructor passes a null inner exception.
 */
using System;

namespace Privitix.Mail
{
  public class MailException : Exception
  {
    public MailException(string message, Exception exInnerException)
      : base(message, exInnerException)
    {
    }

    public MailException(string message)
      : this(message, null)
    { }
  }
}

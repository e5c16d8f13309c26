/*
 * Template kinds for the obsolete MailSender overload; PasswordRecover has no subject or path.
 */
using System;

namespace Privitix.Mail
{
  [Obsolete("Support for this type of message templates are deprecated")]
  public enum MailTemplates
  {
    InviteNew,
    InviteReminder,
    PasswordRecover
  }
}

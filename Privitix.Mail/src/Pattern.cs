namespace Privitix.Mail
{
  /// <summary>
  /// Holds the regular expression used to check e-mail addresses.
  /// </summary>
  public static class Pattern
  {
    /// <summary>
    /// E-mail address pattern
    /// http://www.regular-expressions.info/email.html
    /// </summary>
    public const string EmailPattern = @"^[a-zA-Z0-9.!#$%&’*+/=?^_`{|}~-]+@[a-zA-Z0-9-]+(?:\.[a-zA-Z0-9-]+)*$";
  }
}

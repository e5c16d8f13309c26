  /*
   * SMS connection to one phone number whose messages are translated by CydaTroProtocol.
   */
  using WelmeRel.Online.Net.Sms;
  using Privitix.Message;
  using WelmeRel.Online.Net;
  using WelmeRel.Online.Message;
  using WelmeRel.Online.Directory;

  namespace WelmeRel.CydaTro
  {
    public class CydaTroSmsConnection : SmsConnection
    {
      public CydaTroSmsConnection(MSISDN numPhone) : base(numPhone)
      {

      }

      #region NmeaConnection (Protocol) methods.
      /// <summary>We must create this from now on since everything has to be inside NmeaObjects.</summary>
      protected override Protocol CreateProtocol()
      {
        return new CydaTroProtocol(this);
      }

      protected override void DoProtocolToDevice(byte[] arrData)
      {
        // Outgoing bytes are decoded as ASCII and trimmed, so surrounding whitespace, such as a
        // trailing CR LF, is not sent in the SMS.
        string s = System.Text.Encoding.ASCII.GetString(arrData);
        s = s.Trim();
        base.DoProtocolToDevice(System.Text.Encoding.ASCII.GetBytes(s));
      }

      #endregion
    }
  }

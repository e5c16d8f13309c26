  /*
   * Splits CydaTro text into fields separated by '=' and ',' and ended by CR LF, and uses the
   * first field to tell a $RP report from a command response. "$RP" sets the prefix, "OK" or
   * "ERROR" becomes the command, "$SNDTXT" gives command SNDTXT and "AT$SNDGA" gives SNDGA. A
   * first field containing ':' or '+' splits into prefix and command, as "$SNDGA:x" gives prefix
   * "$SNDGA" and command "x". Any other first field is read as a $RP report without its prefix.
   */
  using System;
  using Privitix.Nmea;

  namespace WelmeRel.CydaTro
  {
    /// <summary>Extends <code>Privitix.Nmea.Sentence</code> for easier accessors to the CydaTro specific sentence fields.</summary>
    public class CydaTroSentence : Sentence
    {
      static private char[] m_arrCmdSplit = new char[] { ':', '+' };
      static private char[] m_arrDelimiters = new char[] { '=', ',' };

      private string m_strCommand = null;
      private string m_strPrefix = null;
      private int m_iFieldOffset = 0;

      /// <summary>Sentence constructor</summary>
      internal CydaTroSentence(byte[] arrData) : base(arrData, m_arrDelimiters, new string[] { "\r\n" })
      {
        m_Parse();
      }
      
      /// <summary>Returns the prefix of the sentence, $RP etc.</summary>
      public string Prefix
      {
        get
        {
          return m_strPrefix;
        }
      }

      /// <summary>Gets one field of the sentence</summary>
      public override string GetField(int iIndex)
      {
        return base.GetField(iIndex + m_iFieldOffset);
      }

      public override string GetCommand()
      {
        return m_strCommand;
      }

      /// <summary>
      /// Internal method for parsing sentence
      /// </summary>
      private void m_Parse()
      {
        // Runs before any offset is set, so this is the raw first field.
        string str00 = GetField(0);
        string[] pieces = str00.Split(m_arrCmdSplit);

        if (pieces.Length == 1)
        {
          //Command without prefix
          if (str00 == "$RP")
          {
            m_strPrefix = str00;
          }
          else if (str00 == "OK" || str00 == "ERROR")
          {
            m_strCommand = str00;
          }
          else if (str00.Substring(0, 1) == "$")
          {
            m_strCommand = str00.Substring(1);
          }
          else if (str00.Length > 3 && str00.Substring(0, 3) == "AT$")
          {
            m_strCommand = str00.Substring(3);
          }
          else
          {
            m_strPrefix = "$RP";
            // An offset of -1 shifts every index down, so GetField(1) returns raw field 0 and the
            // sentence reads like one that starts with $RP.
            m_iFieldOffset = -1;
          }
        }
        else
        {
          m_strPrefix = pieces[0];
          if (m_strPrefix == "$RP")
          {
          }
          else
          {
            m_strCommand = pieces[1];
          }
        }
      }
    }
  }

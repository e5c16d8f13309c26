/*
 * Holds the outcome of running a field script as five values fixed by the constructor and exposed
 * through read-only properties, each marked for serialization alongside a computed timestamp.
 */
namespace WelmeRel.Directory.Service.view {
  [Privitix.Serialization.Serialize]
  public class RunFieldScriptResult {
    private bool m_bSuccess;
    private bool m_bIsNullOrUndefined;
    private string m_strLogOutput;
    private string m_strErrorMessage;
    private string m_strValue;

    /// <summary>
    /// Arguments are stored as given, with no checks or defaults, so null strings stay null.
    /// </summary>
    public RunFieldScriptResult (
      bool bSuccess, bool bIsNullOrUndefined,
      string strLogOutput, string strErrorMessage,
      string strValue)
    {
      m_bSuccess = bSuccess;
      m_bIsNullOrUndefined = bIsNullOrUndefined;
      m_strLogOutput = strLogOutput;
      m_strErrorMessage = strErrorMessage;
      m_strValue = strValue;
    }
    
    [Privitix.Serialization.Serialize]
    public bool Success {
      get { return m_bSuccess; }
    }

    [Privitix.Serialization.Serialize]
    public bool IsNullOrUndefined {
      get { return m_bIsNullOrUndefined; }
    }

    [Privitix.Serialization.Serialize]
    public string LogOutput {
      get { return m_strLogOutput; }
    }

    [Privitix.Serialization.Serialize]
    public string ErrorMessage {
      get { return m_strErrorMessage; }
    }

    [Privitix.Serialization.Serialize]
    public string Value {
      get { return m_strValue; }
    }

    [Privitix.Serialization.Serialize]
    public string Timestamp {
      // Not stored: local time is read on every access and formatted with the current culture, so
      // it marks when the property is read, such as at serialization.
      get { return System.DateTime.Now.ToString(); }
    }
  }
}

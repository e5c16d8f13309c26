/*
 * Holds a template command's step progress and converts it to and from a comma-separated string.
 * ToString writes all five fields in a fixed order, and Parse reads them back in the same order,
 * so the two must change together.
 */
using System;
using System.Linq;

namespace WelmeRel.Online.Command.Template {
  internal class TemplateCmdCustomState {

    public int CurrentStepID { get; set; }

    public int StepsStarted { get; set; }

    public int StepRetry { get; set; }

    public int TimeoutID { get; set; }

    public bool SentWhileOffline { get; set; }

    public TemplateCmdCustomState(int iCurrentStepID, int iStepsStarted, int iStepRetry, int iTimeoutID, bool bSentWhileOffline) {
      this.CurrentStepID = iCurrentStepID;
      this.StepsStarted = iStepsStarted;
      this.StepRetry = iStepRetry;
      this.TimeoutID = iTimeoutID;
      this.SentWhileOffline = bSentWhileOffline;     
    }

    /// <summary>
    /// Accepts 2, 4 or 5 fields, and missing fields default to 0 or false. For example, "3,2" gives
    /// step 3 with 2 steps started and zero retry and timeout, while "3,2,1,7,True" also sets retry
    /// 1, timeout 7 and SentWhileOffline.
    /// </summary>
    public static TemplateCmdCustomState Parse(String strCustomState) {
      if (strCustomState == null)
        throw new GateCmdException("strCustomState is null.");

      String[] values = strCustomState.Split(new char[] { ',' });
      // An empty string splits into one field and fails here, as does a count of 3 or more than 5.
      if (values.Length != 2 && values.Length != 4 && values.Length != 5)  // Shouldn't be 3!
        throw new GateCmdException(String.Format("Failed to parse {0}", strCustomState));


      // Parse values
      int iCurrentStepID = 0;
      if (!int.TryParse(values[0], out iCurrentStepID))
        throw new GateCmdException(String.Format("Failed to parse step id from {0}", strCustomState));

      int iStepsExecuted = 0;
      if (!int.TryParse(values[1], out iStepsExecuted))
        throw new GateCmdException(String.Format("Failed to parse step number from {0}", strCustomState));

      int iStepRetry = 0;
      int iTimeoutID = 0;
      if (values.Length >= 4) {
        if (!int.TryParse(values[2], out iStepRetry))
          throw new GateCmdException(String.Format("Failed to parse step retry from {0}", strCustomState));
      
        if (!int.TryParse(values[3], out iTimeoutID))
          throw new GateCmdException(String.Format("Failed to parse timeoutId attempt from {0}", strCustomState));
      }

      bool sentWhileOffline = false;
      // An unparsable fifth field does not throw; TryParse leaves the flag false.
      if (values.Length >= 5) {
        bool.TryParse(values[4], out sentWhileOffline);
      }

      return new TemplateCmdCustomState(iCurrentStepID, iStepsExecuted, iStepRetry, iTimeoutID, sentWhileOffline);     
    }

    /// <summary>
    /// Booleans print as "True" or "False", which bool.TryParse in Parse reads back.
    /// </summary>
    public override String ToString() {
      return String.Format("{0},{1},{2},{3},{4}", CurrentStepID, StepsStarted, StepRetry, TimeoutID, SentWhileOffline);
    }


  }
}

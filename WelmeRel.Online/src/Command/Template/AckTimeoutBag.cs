/*
 * Immutable holder that pairs a device ID, a command queue item ID and a step ID with the
 * AckTimeoutAction to take; only the constructor sets its values.
 */
using Privitix.Message;

namespace WelmeRel.Online.Command.Template {
  public class AckTimeoutBag {

    public AckTimeoutAction AckTimeoutAction { get; private set; }
    public int DeviceID { get; private set; }
    public long CmdQueueItemID { get; private set; }
    public int StepID { get; private set; }

    public AckTimeoutBag(int iDeviceID, long lCmdQueueItemID, int iStepID, AckTimeoutAction action) {
      DeviceID = iDeviceID;
      CmdQueueItemID = lCmdQueueItemID;
      StepID = iStepID;
      AckTimeoutAction = action;
    }

  }
}

namespace Privitix.Directory
{
  /// <summary>
  /// Represents an UsersInAppStore mirrored on several machines.
  /// The most recent data will always be used. Network outage
  /// may cause this mirror to be out of sync with the master.
  /// </summary>
  public class UsersInAppStoreMirrorer : IMirrored
  {

    public UsersInAppStoreMirrorer()
    {
      this.Mirrorer = new RPCMirrorer(this);
      EnableMirroring = true;
    }

    /// <summary>
    /// Applies a change received from another machine directly with the do* methods, so it is not
    /// sent on again. Unknown operations are ignored.
    /// </summary>
    public void HasMutated(MirroredMutatedArgument change)
    {            
      switch(change.GetArgument<string>("operation"))
      {
        case "add":
          {
            var iAppID = change.GetArgument<int>("iAppID");
            var iUserID = change.GetArgument<int>("iUserID");
            // Creates the local store on demand if this machine has not built it yet.
            UsersInAppStore.GetSingleton().doAdd(iAppID, iUserID);
            break;
          }
        case "remove":
          {
            var iAppID = change.GetArgument<int>("iAppID");
            var iUserID = change.GetArgument<int>("iUserID");
            UsersInAppStore.GetSingleton().doRemove(iAppID, iUserID);
            break;
          }
        case "clear":
          {
            UsersInAppStore.doClear();
            break;
          }
      }
      
    }

    
    /// <summary>
    /// Represents the actual object being mirrored
    /// </summary>
    /// <value>The mirrorer.</value>
    public Mirrorer Mirrorer { get; set; }

    /// <summary>
    /// Turn on mirroring.
    /// </summary>
    /// <value>The enable mirroring.</value>
    public bool EnableMirroring { get; set; }

    /// <summary>
    /// Each trigger sends the operation name and ids under the argument keys that HasMutated reads.
    /// </summary>
    public void TriggerAdd(int iAppID, int iUserID)
    {      
      Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("operation","add").AddArgument("iAppID",iAppID).AddArgument("iUserID",iUserID));
    }

    public void TriggerRemove(int iAppID, int iUserID)
    {
      Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("operation", "remove").AddArgument("iAppID", iAppID).AddArgument("iUserID", iUserID));
    }

    public void TriggerClear()
    {
      Mirrorer.PropagateChanges(new MirroredMutatedArgument(this).AddArgument("operation", "clear"));
    }

  }
}

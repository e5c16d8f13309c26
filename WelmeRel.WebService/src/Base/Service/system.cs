/*
 * Exposes a JSON-RPC method that applies a mirrored change only when the request's session cookie
 * has a positive session ID, with the Mirrorer flag raised while it runs.
 */
using Privitix.Json.Rpc;
using System.Web;
using System.Web.SessionState;
using Privitix;
using Privitix.DAO;
using Privitix.Web;
using Jayrock.Json;
using Jayrock.JsonRpc;
using Jayrock.JsonRpc.Web;

namespace WelmeRel.Base.Service {
  public class system : JsonServiceBase {
    [JsonRpcMethod]
    public void MirroredHasMutated(int appId, MirroredMutatedArgument argument) {
      try {
        Mirrorer.Mirroring = true;
        int sessionID = SessionCookie.Get(HttpContext.Current).SessionID;

        // only apply the change for a valid session
        if (sessionID > 0) {
          argument.ApplyChange();
        }

      } finally {
        // Resetting the flag in finally lowers it even when the cookie lookup or ApplyChange
        // throws.
        Mirrorer.Mirroring = false;
      }
    }

    public override void ProcessRequest() {
        // normal way
        base.ProcessRequest();
    }
  }
}

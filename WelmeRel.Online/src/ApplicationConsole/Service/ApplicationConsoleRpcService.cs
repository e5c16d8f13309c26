/*
 * Exposes the console operations as JSON-RPC methods under the "ApplicationConsole" namespace.
 * Each method delegates to a facade bound to the caller's session and wraps the result under the
 * key "result".
 */
using Privitix.Reflection;
using Jayrock.JsonRpc;

namespace WelmeRel.Online.ApplicationConsole.Service
{
  [Loadable(Description = "ApplicationConsole JSON-RPC Service")]
  public class ApplicationConsoleRpcService : Net.Http.Rpc.RpcHandler
  {
    public override string Namespace
    {
      get { return "ApplicationConsole"; }
    }

    [JsonRpcMethodAttribute(Idempotent = true)]
    public Privitix.Serialization.SerializationWrapper GetMessageList(int appId)
    {
      return new Privitix.Serialization.SerializationWrapper(ApplicationConsoleFacade.GetMessageList(appId), "result");
    }

    [JsonRpcMethodAttribute(Idempotent = true)]
    public Privitix.Serialization.SerializationWrapper GetApplicationConsoleSettings(int appId)
    {
      return new Privitix.Serialization.SerializationWrapper(ApplicationConsoleFacade.GetApplicationConsoleSettings(appId), "result");
    }

    [JsonRpcMethodAttribute(Idempotent = true)]
    public Privitix.Serialization.SerializationWrapper SetApplicationConsoleSettings(int appId, string strLogOnlyContaining, int iMaxMessages)
    {
      return new Privitix.Serialization.SerializationWrapper(ApplicationConsoleFacade.SetApplicationConsoleSettings(appId, strLogOnlyContaining, iMaxMessages), "result");
    }

    public ApplicationConsoleRpcFacade ApplicationConsoleFacade
    {
      // A new facade is built on every access, so each call works with the current request's
      // session ID.
      get { return new ApplicationConsoleRpcFacade((int) SessionID); }
    }
  }
}

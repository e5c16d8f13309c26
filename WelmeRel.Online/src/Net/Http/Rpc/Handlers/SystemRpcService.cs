/*
 * Exposes a "System" JSON-RPC method that applies a mirrored change while the global mirroring
 * flag is raised.
 */
using Jayrock.JsonRpc;
using Privitix;
using Privitix.Reflection;
using Privitix.Directory;

namespace WelmeRel.Online.Net.Http.Rpc.Handlers
{
    [Loadable( Description="System RPC Service" )]
	public class SystemRpcService : SystemRpcHandler
	{
		[JsonRpcMethod]
		public void MirroredHasMutated(int appId, MirroredMutatedArgument argument)
		{
			try
			{
				// The flag is cleared in finally even if ApplyChange throws. With SessionID 0 or
				// less, the argument is ignored.
				Privitix.Mirrorer.Mirroring = true;
				if(SessionID > 0)
					argument.ApplyChange();
			}
			finally
			{
				Privitix.Mirrorer.Mirroring = false;
			}
		}
		
		public override string Namespace { get { return "System"; } }
	}
}

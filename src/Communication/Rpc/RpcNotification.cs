/*
 * RPC call that has a method and parameters but no request Id.
 */
namespace Shared.Communication.Rpc
{
	public class RpcNotification
	{
		public string Method;

		public object Parameters;

		public override string ToString()
		{
			return $"[Notification:{Method}:{Parameters}]";
		}
	}
}

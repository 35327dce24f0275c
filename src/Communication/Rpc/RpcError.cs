/*
 * Error reply to an RPC call: an optional request Id, a numeric Code and the Message text.
 */
namespace Shared.Communication.Rpc
{
	public class RpcError
	{
		public int? Id { get; set; }

		public long Code { get; set; }

		public string Message { get; set; }

		public override string ToString()
		{
			return $"[RpcError: {Id}:{Code}:{Message}]";
		}
	}
}

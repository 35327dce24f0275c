/*
 * Successful reply to the request with the matching Id, holding the raw result value.
 */
namespace Shared.Communication.Rpc
{
	public class RpcResult
	{
		public object Result;
		public int Id;

		public override string ToString()
		{
			return $"[Result:{Id} {Result}]";
		}
	}
}

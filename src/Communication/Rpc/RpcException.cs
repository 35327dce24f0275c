/*
 * Exception that carries an RpcError and uses the error's ToString form as its message.
 */
#region

using System;

#endregion

namespace Shared.Communication.Rpc
{
	public class RpcException : Exception
	{
		public RpcException(RpcError rpcError)
			: base(rpcError.ToString())
		{
			RpcError = rpcError;
		}

		public RpcError RpcError { get; private set; }
	}
}

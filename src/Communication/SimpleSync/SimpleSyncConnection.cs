/*
 * Sends SimpleSync save messages over a JSON-RPC worker, which this connection owns and disposes.
 * StartBlocking hands the calling thread over to the worker.
 */
#region

using System;
using Shared.Communication.JsonRpc;
using Shared.Communication.Rpc.Interfaces;
using Shared.Communication.SimpleSync.Contracts;
using Shared.Debug;

#endregion

namespace Shared.Communication.SimpleSync
{
	public class SimpleSyncConnection : IDisposable
	{
		private readonly IRpcCommunication _rpc;

		public SimpleSyncConnection(JsonRpcWorker jsonRpcWorker)
		{
			_rpc = jsonRpcWorker;
		}

		public void StartBlocking()
		{
			_rpc.StartBlocking();
		}

		public void Save(dynamic root, string url)
		{
			var json = new SaveContract {Data = root, Url = url};

			try
			{
				// The reply is discarded. An IOException is only logged, so the caller never sees
				// a failed save; other exceptions still propagate.
				_rpc.RequestWithObject<dynamic>("simplesync.save", json);
			}
			catch (System.IO.IOException e)
			{
				Log.Error($"SimpleSync.save failed. Reason: {e.Message}");
			}
		}

		public void Dispose()
		{
			_rpc.Dispose();
		}
	}
}

/*
 * JSON-RPC service whose handlers for incoming SimpleSync save and event calls forward to the
 * OnSave and OnEvent delegates and log generic errors.
 */
#region

using Newtonsoft.Json.Linq;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Communication.SimpleSync.Contracts;
using Shared.Debug;

#endregion

namespace Shared.Communication.SimpleSync
{
	public class SimpleSyncRpc : IJsonRpcService
	{
		public delegate void OnEventDelegate();

		public delegate void OnSaveDelegate(JContainer contract);

		public OnSaveDelegate OnSave;
		public OnEventDelegate OnEvent;

		public void simplesync_save(string url, JContainer data, string type)
		{
			Log.Debug("simplesync_save");
			// OnSave must be assigned before a save arrives, or the call throws. Only data is
			// passed on; url and type are not.
			OnSave(data);
		}

		public void simplesync_event(EventContract eventMessage)
		{
			Log.Debug("simplesync_event");
			// OnEvent must be assigned, and the event contract itself is not passed on.
			OnEvent();
		}

		public void on_error(long code, string message)
		{
			Log.Error($"Returned generic error with code '{code}' and message '{message}'");
		}
	}
}

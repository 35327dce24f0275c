/*
 * Outgoing RPC requests whose replies complete a typed task. Callers await TaskCompletion, while
 * the response handler calls TrySetResult or TrySetException through the base class without
 * knowing T.
 */
#region

using System;
using System.Threading.Tasks;
using Shared.Debug;
using Shared.Utility.Json;

#endregion

namespace Shared.Communication.Rpc
{
	public abstract class RpcRequestBase
	{
		public string Method;
		public int Id;

		public object Parameters;

		public abstract bool TrySetResult(object result);

		public abstract bool TrySetException(Exception e);

		public abstract Type GetResultType();
	}

	public class RpcRequest<T> : RpcRequestBase
	{
		public T Result { get; set; }
		public TaskCompletionSource<T> TaskCompletion { get; set; }

		/// <summary>
		/// With no TaskCompletion the reply is dropped and true is returned. Null, bool and string
		/// are cast directly; any other value is re-parsed from its string form into T, unless T is
		/// object[]. A failed cast or parse faults the task and returns false.
		/// </summary>
		public override bool TrySetResult(object result)
		{
			if (TaskCompletion == null)
			{
				return true;
			}

			var parsed = false;
			try
			{
				switch (result)
				{
					case null:
					case bool _:
					case string _:
						Result = (T) result;
						break;
					default:
						if (typeof(T) == typeof(object[]))
						{
							Result = (T) result; // object[] needs no parsing
						}
						else
						{
							Result = Serializer.ToObject<T>(result.ToString());
						}

						break;
				}

				parsed = true;
			}
			catch (Exception e)
			{
				Log.Debug($"Can not set result for task. {e.Message}");
				TaskCompletion.TrySetException(e);
			}

			return parsed && TaskCompletion.TrySetResult(Result);
		}

		public override bool TrySetException(Exception e)
		{
			if (TaskCompletion == null)
			{
				return true;
			}

			Log.Trace($"TrySetException for request {e}");

			return TaskCompletion.TrySetException(e);
		}

		public override Type GetResultType()
		{
			return typeof(T);
		}
	}
}

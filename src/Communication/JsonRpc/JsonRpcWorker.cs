using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.Base.Stream.Interfaces;
using Shared.Communication.JsonRpc.Contracts;
using Shared.Communication.JsonRpc.Interfaces;
using Shared.Communication.Rpc;
using Shared.Communication.Rpc.Interfaces;
using Shared.Debug;
using Shared.Utility.Json;
using Shared.Utility.Thread;

namespace Shared.Communication.JsonRpc
{
    /// <summary>
    /// A JSON-RPC 2.0 peer over a text message channel, one message each. It sends requests and
    /// matches their replies by id, and serves the other end's calls from the service's public
    /// methods one at a time in arrival order. A request waits without a time limit for its reply
    /// or the end of the connection; batches are not understood. It owns the channel.
    /// </summary>
    public class JsonRpcWorker : IRpcCommunication
    {
        /// <summary>
        /// Standard JSON-RPC 2.0 error codes. -32000 lies in the range the specification leaves to
        /// implementations.
        /// </summary>
        private const long ParseError = -32700;
        private const long MethodNotFound = -32601;
        private const long InvalidParams = -32602;
        private const long InternalError = -32603;
        private const long NotMainConnection = -32000;

        // Dates stay strings, so a string argument or result arrives as it was sent.
        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings {DateParseHandling = DateParseHandling.None};

        private readonly ITextMessageCommunication _communication;
        private readonly string _name;
        private readonly bool _isMainConnection;
        /// <summary>
        /// Guarded by _pendingLock. An entry leaves only through TakePending or Disconnect, so each
        /// request is completed from one place.
        /// </summary>
        private readonly Dictionary<int, RpcRequestBase> _pending = new Dictionary<int, RpcRequestBase>();
        private readonly object _pendingLock = new object();
        /// <summary>
        /// Serializes writes so two messages from different threads never interleave on the
        /// channel.
        /// </summary>
        private readonly object _sendLock = new object();
        private readonly object _dispatchLock = new object();
        private readonly ManualResetEventSlim _disconnectedEvent = new ManualResetEventSlim(false);
        private volatile IJsonRpcService _service;
        /// <summary>
        /// Each incoming call is chained onto this task, which runs them one after another in
        /// arrival order.
        /// </summary>
        private Task _dispatchTail = Task.CompletedTask;
        /// <summary>
        /// Ids start at 1 and wrap past int.MaxValue.
        /// </summary>
        private int _lastId;
        private bool _disconnected;

        public event Action OnDisconnected;

        public JsonRpcWorker(IJsonRpcService service, ITextMessageCommunication communication, string name, bool isMainConnection)
        {
            _service = service;
            _communication = communication;
            _name = name;
            _isMainConnection = isMainConnection;
        }

        /// <summary>
        /// Reads on a thread of its own and returns at once.
        /// </summary>
        public void Start()
        {
            LongThread.Run(ReadLoop, _name + " JSON-RPC");
        }

        /// <summary>
        /// Reads on the calling thread until the connection ends.
        /// </summary>
        public void StartBlocking()
        {
            ReadLoop();
        }

        /// <summary>
        /// Calls served after this go to the new service.
        /// </summary>
        public void UpgradeService(IJsonRpcService service)
        {
            // Volatile so the read and dispatch threads see the swap; a call already running keeps
            // the service it read at its start.
            _service = service;
        }

        public void WaitForDisconnect()
        {
            // No time limit; returns at once if the connection has already ended.
            _disconnectedEvent.Wait();
        }

        public T RequestWithObject<T>(string method, object parameters = null)
        {
            // GetResult rethrows the IOException or RpcException itself, not an AggregateException.
            return SendRequest<T>(method, parameters).GetAwaiter().GetResult();
        }

        public T Request<T>(string method, params object[] args)
        {
            // The params array goes out as a JSON array, so the other end binds it by position.
            return SendRequest<T>(method, args).GetAwaiter().GetResult();
        }

        public Task<T> RequestWithObjectTask<T>(string method, object parameters)
        {
            // Failures come back in the task rather than being thrown here.
            return SendRequest<T>(method, parameters);
        }

        public void Dispose()
        {
            Disconnect();
        }

        private Task<T> SendRequest<T>(string method, object parameters)
        {
            // Continuations run asynchronously so caller code never runs on the read thread, where
            // a further blocking request would stall the reader.
            var request = new RpcRequest<T>
            {
                Method = method,
                Id = Interlocked.Increment(ref _lastId),
                Parameters = parameters,
                TaskCompletion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously)
            };

            lock (_pendingLock)
            {
                // Checked under the lock Disconnect uses, so no request is registered after the
                // pending list has been drained.
                if (_disconnected)
                {
                    request.TrySetException(new IOException("Connection lost."));
                    return request.TaskCompletion.Task;
                }

                // Registered before sending, as the reply may arrive before Send returns.
                _pending[request.Id] = request;
            }

            try
            {
                Send(new JsonRpcRequestContract {Method = method, Params = parameters, Id = request.Id});
            }
            catch (Exception e)
            {
                Log.Debug($"[{_name}] Request '{method}' not sent: {e.Message}");
                // Removed so the request is not failed a second time on disconnect.
                TakePending(request.Id);
                request.TrySetException(e);
            }

            return request.TaskCompletion.Task;
        }

        private void Send(object message)
        {
            var text = Serializer.ToJson(message);
            lock (_sendLock)
            {
                _communication.Send(text);
            }
        }

        private RpcRequestBase TakePending(int id)
        {
            lock (_pendingLock)
            {
                if (_pending.TryGetValue(id, out var request))
                {
                    _pending.Remove(id);
                }

                return request;
            }
        }

        private void ReadLoop()
        {
            try
            {
                while (true)
                {
                    // Any exception, from reading or from handling, ends the loop and the
                    // connection.
                    Handle(_communication.Read());
                }
            }
            catch (Exception e)
            {
                Log.Debug($"[{_name}] Connection ended: {e.Message}");
            }

            Disconnect();
        }

        private void Handle(string text)
        {
            JsonRpcIncomingContract message;
            try
            {
                message = JsonConvert.DeserializeObject<JsonRpcIncomingContract>(text, ReadSettings);
            }
            catch (JsonException e)
            {
                Log.Warn($"[{_name}] Received a message that is not JSON-RPC: {e.Message}");
                // JValue.CreateNull is not a C# null, so Answer sends this reply with "id": null
                // as JSON-RPC requires.
                Answer(JValue.CreateNull(), new JsonRpcErrorReplyContract {Error = new JsonRpcErrorContract {Code = ParseError, Message = "Parse error"}});
                return;
            }

            // Text that is the JSON literal null deserializes to null and is dropped without a
            // reply.
            if (message == null)
            {
                return;
            }

            if (message.Method != null)
            {
                // A JSON null id counts as a notification, so the call is not answered.
                var id = IsNull(message.Id) ? null : message.Id;
                // Served off the read thread so replies keep arriving while a service method waits
                // on a request of its own. Otherwise that method would deadlock.
                Enqueue(() => Serve(message.Method, message.Params, id));
                return;
            }

            // Only integer ids can match a pending request; string or fractional ids give null.
            var requestId = IsNull(message.Id) || message.Id.Type != JTokenType.Integer ? (int?) null : message.Id.Value<int>();
            // Error is checked before result, so a message carrying both counts as an error.
            if (message.Error != null)
            {
                HandleError(new RpcError {Id = requestId, Code = message.Error.Code, Message = message.Error.Message});
            }
            else if (requestId != null)
            {
                HandleResult(requestId.Value, message.Result);
            }
        }

        private void HandleResult(int id, JToken result)
        {
            var request = TakePending(id);
            if (request == null)
            {
                // Replies to requests this worker did not send are ignored.
                Log.Debug($"[{_name}] Ignored the result for unknown request {id}.");
                return;
            }

            request.TrySetResult(ToClrValue(result, request.GetResultType()));
        }

        /// <summary>
        /// Primitives become CLR values; an array becomes object[] when that is the result type;
        /// anything else stays a JToken, whose text is JSON.
        /// </summary>
        private static object ToClrValue(JToken result, Type resultType)
        {
            if (result is JValue value)
            {
                // JSON integers arrive as long, fractions as double and null as null, whatever T
                // the caller asked for.
                return value.Value;
            }

            return resultType == typeof(object[]) ? Serializer.SingleOrArrayHack(result) : result;
        }

        private void HandleError(RpcError error)
        {
            // Errors without an id, such as the peer's parse errors, never match a request.
            var request = error.Id == null ? null : TakePending(error.Id.Value);
            if (request != null)
            {
                request.TrySetException(new RpcException(error));
                return;
            }

            // An error tied to no request of this side goes to the service, in call order.
            Enqueue(() =>
            {
                try
                {
                    _service.on_error(error.Code, error.Message);
                }
                catch (Exception e)
                {
                    Log.Error($"[{_name}] on_error failed: {e.Message}");
                }
            });
        }

        private void Enqueue(Action action)
        {
            lock (_dispatchLock)
            {
                // ContinueWith runs even when the previous step faulted, so one failed action does
                // not stop the queue. TaskScheduler.Default keeps the actions off any caller's
                // scheduler.
                _dispatchTail = _dispatchTail.ContinueWith(_ => action(), TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Runs one incoming call; a call without id (a notification) is never answered.
        /// </summary>
        private void Serve(string method, JToken parameters, JToken id)
        {
            // Read once so a concurrent UpgradeService cannot mix two services within one call.
            var service = _service;
            var target = FindMethod(service, method);
            if (target == null)
            {
                Log.Warn($"[{_name}] Unknown method '{method}'.");
                AnswerError(id, MethodNotFound, $"Method '{method}' not found.");
                return;
            }

            // Inherited attributes count too, so an override of a main-only method stays
            // main-only.
            if (!_isMainConnection && target.IsDefined(typeof(AllowOnlyOnMainConnectionAttribute), true))
            {
                Log.Warn($"[{_name}] Refused '{method}' on a connection that is not main.");
                AnswerError(id, NotMainConnection, $"Method '{method}' is only allowed on the main connection.");
                return;
            }

            object[] args;
            try
            {
                // Any failure while binding, including a conversion that throws, is answered as
                // invalid params.
                args = BindArguments(target.GetParameters(), parameters);
            }
            catch (Exception e)
            {
                Log.Warn($"[{_name}] Invalid params for '{method}': {e.Message}");
                AnswerError(id, InvalidParams, $"Invalid params for '{method}'.");
                return;
            }

            object result;
            try
            {
                result = target.Invoke(service, args);
            }
            catch (TargetInvocationException e)
            {
                // An exception thrown inside the method arrives wrapped; its own message is
                // returned to the caller.
                var cause = e.InnerException ?? e;
                Log.Warn($"[{_name}] '{method}' failed: {cause.Message}");
                AnswerError(id, InternalError, cause.Message);
                return;
            }

            try
            {
                // Serialization happens inside Send, so a result that cannot be written to JSON is
                // answered with InternalError instead.
                Answer(id, new JsonRpcResultContract {Result = result, Id = id});
            }
            catch (JsonException e)
            {
                Log.Error($"[{_name}] Result of '{method}' could not be written: {e.Message}");
                AnswerError(id, InternalError, $"Result of '{method}' could not be written.");
            }
        }

        /// <summary>
        /// '.' and '-' of wire names stand for '_'; only the service's own public methods count.
        /// </summary>
        private static MethodInfo FindMethod(IJsonRpcService service, string method)
        {
            // Example: "site.list" and "site-list" both find site_list. Matching is
            // case-sensitive, and among overloads the one GetMethods lists first is taken.
            var name = method.Replace('.', '_').Replace('-', '_');
            return service.GetType()
                .GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == name && !m.IsSpecialName && m.DeclaringType != typeof(object));
        }

        /// <summary>
        /// An object binds by parameter name, an array by position and a single value is the first
        /// argument; a missing argument takes the parameter's default.
        /// </summary>
        private static object[] BindArguments(ParameterInfo[] parameters, JToken given)
        {
            var named = given as JObject;
            object[] positional = null;
            if (named == null && !IsNull(given))
            {
                var values = Serializer.SingleOrArrayHack(given);
                // A single value becomes a one-element argument list; a primitive is unwrapped to
                // its CLR value.
                positional = values as object[] ?? new[] {values is JValue value ? value.Value : values};
            }

            var args = new object[parameters.Length];
            for (var i = 0; i < parameters.Length; i++)
            {
                object argument = null;
                if (named != null)
                {
                    // Named members that match no parameter are ignored.
                    argument = Serializer.GetPropertyValue(named, parameters[i].Name);
                }
                else if (positional != null && i < positional.Length)
                {
                    argument = positional[i];
                }

                // Example: f(int a, int b = 7) called with [3] gets (3, 7). A missing argument
                // without a default becomes null, or zero for a value type.
                args[i] = argument == null && parameters[i].HasDefaultValue
                    ? parameters[i].DefaultValue
                    : ToParameterType(argument, parameters[i].ParameterType);
            }

            return args;
        }

        private static object ToParameterType(object argument, Type type)
        {
            if (argument == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            // A value already of the parameter's type is used as is. Others, such as a long for an
            // int parameter, go through JToken conversion.
            if (type.IsInstanceOfType(argument))
            {
                return argument;
            }

            var token = argument as JToken ?? JToken.FromObject(argument);
            return token.ToObject(type);
        }

        private void AnswerError(JToken id, long code, string message)
        {
            Answer(id, new JsonRpcErrorReplyContract {Error = new JsonRpcErrorContract {Code = code, Message = message}, Id = id});
        }

        private void Answer(JToken id, object reply)
        {
            // A null id means a notification, which is never answered.
            if (id == null)
            {
                return;
            }

            try
            {
                Send(reply);
            }
            catch (IOException e)
            {
                Log.Debug($"[{_name}] Reply not sent: {e.Message}");
            }
        }

        private static bool IsNull(JToken token)
        {
            return token == null || token.Type == JTokenType.Null;
        }

        /// <summary>
        /// Runs once: closes the channel, fails the waiting requests with IOException, raises
        /// OnDisconnected and then wakes WaitForDisconnect.
        /// </summary>
        private void Disconnect()
        {
            List<RpcRequestBase> pending;
            lock (_pendingLock)
            {
                if (_disconnected)
                {
                    return;
                }

                _disconnected = true;
                // Taken under the lock but failed outside it; with asynchronous continuations no
                // caller code runs on this thread.
                pending = _pending.Values.ToList();
                _pending.Clear();
            }

            Log.Debug($"[{_name}] Disconnected.");
            _communication.Dispose();
            foreach (var request in pending)
            {
                request.TrySetException(new IOException("Connection lost."));
            }

            try
            {
                // A throwing handler is only logged, so WaitForDisconnect is still woken.
                OnDisconnected?.Invoke();
            }
            catch (Exception e)
            {
                Log.Error($"[{_name}] Disconnect handler failed: {e.Message}");
            }

            // Set last, so WaitForDisconnect returns only after the pending requests were failed
            // and OnDisconnected ran.
            _disconnectedEvent.Set();
        }
    }
}

/*
 * Applies client commands locally at once and sends them to the server in order, with one request
 * in flight at a time. Execute validates and processes a command against the game context, then
 * adds it and its promise to the current batch or to a pause batch. process() moves batches into
 * pendingBatches and posts the head, and the response handlers settle promises before
 * finishProcessing removes that batch and continues. While an immediate command is outstanding,
 * async commands are parked and replayed after the queue drains. StartProcessing must run as a
 * coroutine to drive the periodic sends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RSG;
using UnityCommon.Util;
using UnityEngine;

namespace RentaLia.Client.Commands
{
	public class CommandQueue
	{
		/// <summary>
		/// These static tables are filled once by the static constructor's registration and are
		/// shared by every queue.
		/// </summary>
		private static Dictionary<int, Func<JObject, IClientAsyncCommand>> commandDeserializers =
			new Dictionary<int, Func<JObject, IClientAsyncCommand>>();

		private static Dictionary<int, Func<JObject, IClientNotification>> notificationDeserializers =
			new Dictionary<int, Func<JObject, IClientNotification>>();

		/// <summary>
		/// Stays at MaxValue until the first process(), then is reset to the current time whenever
		/// a send starts with no failures counted.
		/// </summary>
		public DateTime FailingRequestsStartTime { get; private set; }
		public int ConsecutiveFailedRequestCount { get; private set; }


		private Queue<CommandBatch> pendingBatches = new Queue<CommandBatch>();
		private Queue<AsyncCommandInfo> pendingAsyncCommandInfo = new Queue<AsyncCommandInfo>();
		private Queue<CommandBatch> pendingPauseBatch = new Queue<CommandBatch>();

		private CommandBatch currentBatch;
		private CommandRequestPolicy policy;
		private ICommandProcessor immediateCommandProcessor;
		/// <summary>
		/// True from a send until finishProcessing. CanProcess checks it, so a second request
		/// cannot start while one is in flight.
		/// </summary>
		private bool currentlyProcessing = false;

		private GameContext context;
		private GameServer server;

		private string immediateProcessingEndpoint;
		private string processingEndpoint;

		/// <summary>
		/// Clearing this ends the StartProcessing loop. That happens after too many consecutive
		/// network failures.
		/// </summary>
		private bool processingStarted = false;

		private bool offlineMode;
		private bool paused = false;
		/// <summary>
		/// Only assigned by Pause, so it is null until the queue has been paused once.
		/// </summary>
		private CommandBatch pauseBatch{ get; set; }

		static CommandQueue()
		{
			// handled generated serializers
			CommandRegister.Register ();
		}

		public CommandQueue(GameServer server, CommandRequestPolicy requestPolicy, string processingEndpoint, string immediateProcessingEndpoint, GameContext context, SerializableCommandQueue savedState = null, bool offlineMode = false)
		{
			if (server == null)
			{
				throw new ArgumentNullException("server");
			}

			if (requestPolicy == null)
			{
				throw new ArgumentNullException("requestPolicy");
			}

			this.server = server;
			this.processingEndpoint = processingEndpoint;
			this.immediateProcessingEndpoint = immediateProcessingEndpoint;
			this.context = context;
			this.policy = requestPolicy;
			this.offlineMode = offlineMode;

			ConsecutiveFailedRequestCount = 0;
			FailingRequestsStartTime = DateTime.MaxValue;
			currentBatch = new CommandBatch(server.clientVersion);

			// Restored sent batches are queued again for sending. A restored current batch built
			// under another client version is moved to pending, so it keeps its own version header
			// and new commands start in a fresh batch.
			if (savedState != null) {
				pendingBatches = DeserializePendingBatches(savedState.sentCommands, commandDeserializers);
				currentBatch = new CommandBatch(savedState.pendingcommands, commandDeserializers);
				if (currentBatch.clientVersion != server.clientVersion) {
					pendingBatches.Enqueue(currentBatch);
					currentBatch = new CommandBatch(server.clientVersion);
				}
			}
		}

		/// <summary>
		/// A duplicate code throws instead of replacing the earlier registration.
		/// </summary>
		public static void RegisterCommand<T>(int code) where T : IClientAsyncCommand, new()
		{
			if (commandDeserializers.ContainsKey(code))
			{
				throw new System.Exception(string.Format("{0} can't be registered with code {1} because there is already a command with that code!", typeof(T).Name, code));
			}

			commandDeserializers[code] = commandObject => commandObject.ToObject<T>();
		}

		public static void RegisterNotification<T>(int code) where T : IClientNotification, new()
		{
			if (notificationDeserializers.ContainsKey(code))
			{
				throw new System.Exception(string.Format("{0} can't be registered with code {1} because there is already a notification with that code!", typeof(T).Name, code));
			}

			notificationDeserializers[code] = notificationObject => notificationObject.ToObject<T>();
		}

		public event Action<UnityWebResponse> onResponse;
		public event Action RequestStarted;
		public event Action RequestSucceeded;
		public event Action ProcessingFinished;
		public event Action<int, DateTime, Exception> RequestFailed;


		/// <summary>
		/// Only the first call enters the loop. Restored batches are sent at once, and after that
		/// every tick calls process() and then waits a jittered interval.
		/// </summary>
		public IEnumerator StartProcessing()
		{
			if (!processingStarted)
			{
				processingStarted = true;
				if (pendingBatches.Count > 0)
				{
					sendRequest();
				}

				while (processingStarted)
				{
					process();
					yield return new WaitForSeconds(calculateSecondsTillNextRequest(policy));
				}
			}
		}

		/// <summary>
		/// While an immediate command is outstanding, the command is only validated and deferred,
		/// not processed locally. The returned promise is settled when the command is replayed and
		/// validated again.
		/// </summary>
		public ExecutionResult Execute(IClientAsyncCommand command, bool sendQueue = false, bool ignorePause = false, bool ignoreRequestNumber = false) {

			if (immediateCommandProcessor != null) {
				var info = new AsyncCommandInfo (command, sendQueue, ignorePause, ignoreRequestNumber);
				pendingAsyncCommandInfo.Enqueue (info);
				return new ExecutionResult(command.Validate(context), info.promise);
			}

			var promise = new Promise();
			var validationCode = command.Validate(context);
			if (validationCode.ShouldProcessCommand) {
				// While paused, the command still changes local state at once but is held back
				// from sending until Unpause; sendQueue has no effect on this path.
				if (paused && !ignorePause) {
					//limit batch side
					if (pauseBatch.Count >= CommandBatch.MaxBatchSize) {
						pendingPauseBatch.Enqueue(pauseBatch);
						pauseBatch = new CommandBatch(server.clientVersion);
					}

					pauseBatch.Enqueue(command, promise);
					command.Process(context);
					if (ignoreRequestNumber) {
						pauseBatch.ignoreRequestNumber = ignoreRequestNumber;
					}
				} else {
					//limit batch size
					if (currentBatch.Count >= CommandBatch.MaxBatchSize) {
						pendingBatches.Enqueue(currentBatch);
						currentBatch = new CommandBatch(server.clientVersion);
					}

					currentBatch.Enqueue(command, promise);
					command.Process(context);
					if (ignoreRequestNumber) {
						currentBatch.ignoreRequestNumber = ignoreRequestNumber;
					}
					// Sends right away instead of waiting for the next timer tick.
					if (sendQueue) {
						process();
					}
				}

			} else {
				// An invalid command is not processed and not queued; only its promise is
				// rejected.
				var message = string.Format("Invalid command: {0} - {1}", validationCode.Name, command);
				Debug.LogFormat(message);
				promise.Reject(new Exception(message));
			}

			return new ExecutionResult(validationCode, promise);
		}

		private ExecutionResult Execute(AsyncCommandInfo commandInfo) {
			var result = Execute (commandInfo.command, commandInfo.sendQueue, commandInfo.ignorePause, commandInfo.ignoreRequestNumber);
			// Forwards the replayed command's outcome to the promise that was handed out when the
			// command was deferred.
			result.Promise.Then(() => commandInfo.promise.Resolve()).Catch(commandInfo.promise.Reject);
			return result;
		}

		/// <summary>
		/// Only one immediate command may be outstanding. Because process() sends pending batches
		/// first, the immediate request goes out only after every queued async batch has been sent.
		/// </summary>
		public ImmediateExecutionResult<T> Execute<T>(IClientImmediateCommand<T> command) where T : ICommandResponse, new()
		{
			if (immediateCommandProcessor != null) {
				throw new Exception("No commands can be executed until the current immediate command processes a response!");
			}

			var promise = new Promise<T>();
			var validationCode = command.Validate(context);
			if (validationCode.ShouldProcessCommand)
			{
				immediateCommandProcessor = ImmediateCommandProcessor<T>.Create(command, promise);
				process();
			}
			else
			{
				Debug.LogFormat("Invalid immeditate command: {0} - {1}", validationCode.Name, command);
				promise.Reject(new Exception("Invalid immediate command: " + validationCode.Name));
			}

			return new ImmediateExecutionResult<T>(validationCode, promise);
		}

		/// <summary>
		/// Only currentBatch and pendingBatches are written, both as base64 JSON. Promises and
		/// pause batches are not part of the saved state.
		/// </summary>
		public SerializableCommandQueue Serialize()
		{
			var savedState = new SerializableCommandQueue();
			savedState.pendingcommands = Utils.ToBase64(JsonConvert.SerializeObject(currentBatch.ToJson()));
			savedState.sentCommands = Utils.ToBase64(JsonConvert.SerializeObject(SerializePendingQueue(pendingBatches)));
			return savedState;
		}

		private float calculateSecondsTillNextRequest(CommandRequestPolicy policy)
		{
			var actualInterval = (float)policy.TimeBetweenRequests.TotalSeconds;
			// Spreads requests around the interval. Example: 10 seconds gives a wait between 5 and
			// 15 seconds.
			var jitter = UnityEngine.Random.Range(-0.5f, 0.5f) * actualInterval;

			return actualInterval + jitter;
		}

		public bool CanProcess() {
			return !currentlyProcessing && (currentBatch.Count > 0 || pendingBatches.Count > 0 || immediateCommandProcessor != null);
		}

		private void process()
		{
			if (CanProcess()) {
				if (ConsecutiveFailedRequestCount == 0) {
					FailingRequestsStartTime = DalleNia.PlayerTime.Now;
				}

				// The current batch is promoted only when nothing is pending, so a resent head
				// batch never gets new commands mixed into it.
				if (pendingBatches.Count == 0 && currentBatch.Count > 0) {
					pendingBatches.Enqueue(currentBatch);
					currentBatch = new CommandBatch(server.clientVersion);
				}

				if (pendingBatches.Count > 0) {
					sendRequest();
				} else {
					sendImmediateRequest();
				}
			}
		}

		private void sendRequest()
		{
			currentlyProcessing = true;
			if (RequestStarted != null) {
				RequestStarted();
			}

			// Peek keeps the batch at the head until finishProcessing removes it, so a network
			// failure leaves the same batch to be resent.
			var batch = pendingBatches.Peek();
			if (offlineMode) {
				// Offline, every promise resolves as if the server had processed the whole batch.
				batch.ResolvePromises(batch.Count, null);
				finishProcessing();
			} else {

				var headers = new Dictionary<string, string>{
					{"ClientVersion", batch.clientVersion}
				};

				if (batch.ignoreRequestNumber) {
					headers.Add ("IgnoreRequestNumber", "true");
				}

				server.PostWithAuthRetry(processingEndpoint,
					System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(batch.ToJson())), headers)
					.Then(handleServerResponse, handleNetworkError);
			}
		}

		private void sendImmediateRequest()
		{
			currentlyProcessing = true;
			if (RequestStarted != null) {
				RequestStarted();
			}
			if (offlineMode) {
				finishProcessing();
			} else {
				server.PostWithAuthRetry(immediateProcessingEndpoint, immediateCommandProcessor.serialize(), null)
				.Then(handleImmediateServerResponse, handleNetworkError);
			}
		}

		/// <summary>
		/// Below the threshold the batch stays queued and is retried on the next tick, or at once
		/// if an immediate command is waiting. Example: with a maximum of 3, the third consecutive
		/// failure stops the loop and rejects everything queued.
		/// </summary>
		private void handleNetworkError(Exception e)
		{
			ConsecutiveFailedRequestCount++;
			if (RequestFailed != null)
			{
				RequestFailed(ConsecutiveFailedRequestCount, FailingRequestsStartTime, e);
			}

			if (ConsecutiveFailedRequestCount >= policy.MaximumFailuresBeforeCatastrophicError)
			{
				processingStarted = false;
				currentlyProcessing = false;

				if (policy.RepeatedNetworkErrorCallback != null)
				{
					policy.RepeatedNetworkErrorCallback();
				}

				finishFailedProcessing(e);
			}
			else
			{
				currentlyProcessing = false;
				if (immediateCommandProcessor != null) {
					process();
				}
			}

		}

		private void handleServerResponse(UnityWebResponse response)
		{
			try
			{
				if (onResponse != null)
				{
					onResponse(response);
				}

				// Notifications are applied before promises resolve, so code waiting on those
				// promises sees the server's changes.
				if (response.responseCode == 200)
				{

					var serverResponse = JsonConvert.DeserializeObject<AsyncCommandProcessingResponse>(response.stringValue);
					ProcessNotifications(serverResponse.EncodedServerNotifications, context);

					var failException = new Exception("Not all commands were processed!");
					if (pendingBatches.Count > 0) {
						// Example: the server processed 3 of a 5-command batch, so 3 promises
						// resolve, 2 are rejected, and the return value of 2 sends everything down
						// the failure path.
						var resolvedCount =
							pendingBatches.Peek().ResolvePromises((int)serverResponse.ProcessedCommandsCount, failException);
						if (resolvedCount > 0) {
							finishFailedProcessing(failException);
							return;
						}
					}

					// The failure counter resets only after a batch is fully processed.
					ConsecutiveFailedRequestCount = 0;
					if (RequestSucceeded != null) {
						RequestSucceeded();
					}
					finishProcessing();
				}
				else
				{
					var exception = new Exception("Error processing commands: " + response.responseCode + " (" + response.errorMessage + ")");
					finishFailedProcessing(exception);
				}
			}
			catch (Exception e)
			{
				finishFailedProcessing(e);
			}
		}

		private void handleImmediateServerResponse(UnityWebResponse response)
		{
			try
			{
				// The processor is cleared only after Process succeeds; if Process throws, the
				// failure path rejects it instead.
				immediateCommandProcessor.Process(response, context);
				immediateCommandProcessor = null;
				ConsecutiveFailedRequestCount = 0;
				if (RequestSucceeded != null) {
					RequestSucceeded();
				}
				finishProcessing();
			}
			catch (Exception e)
			{
				finishFailedProcessing(e);
			}
		}

		/// <summary>
		/// Removes the batch that was just sent, then handles any remaining work. Deferred async
		/// commands are replayed only once nothing else is queued, and ProcessingFinished fires
		/// only when there is neither.
		/// </summary>
		private void finishProcessing()
		{

			if (pendingBatches.Count > 0) {
				pendingBatches.Dequeue();
			}

			currentlyProcessing = false;
			if (currentBatch.Count > 0 || pendingBatches.Count > 0 || immediateCommandProcessor != null) {
				process();
			} else if (pendingAsyncCommandInfo.Count > 0) {
				while (pendingAsyncCommandInfo.Count > 0) {
					Execute(pendingAsyncCommandInfo.Dequeue());
				}

			} else if (ProcessingFinished != null) {
				ProcessingFinished();
			}
		}

		/// <summary>
		/// Rejects every queued promise, including commands in currentBatch that were never sent
		/// and any deferred commands; pause batches are left alone. It ends through
		/// finishProcessing, which clears currentlyProcessing and, with the queues now empty,
		/// raises ProcessingFinished.
		/// </summary>
		private void finishFailedProcessing(Exception e)
		{
			Debug.LogException(e);
			foreach (var batch in pendingBatches) {
				batch.ResolvePromises(0, e);
			}
			pendingBatches.Clear();
			foreach (var info in pendingAsyncCommandInfo) {
				info.promise.Reject(e);
			}
			pendingAsyncCommandInfo.Clear();
			currentBatch.ResolvePromises(0, e);
			currentBatch.Clear(server.clientVersion);

			if (immediateCommandProcessor != null)
			{
				immediateCommandProcessor.Reject(e);
				immediateCommandProcessor = null;
			}

			if (policy.ProcessingErrorCallback != null)
			{
				policy.ProcessingErrorCallback(e);
			}

			finishProcessing();
		}

		private static JArray SerializePendingQueue(Queue<CommandBatch> pendingCommands)
		{
			var result = new JArray();

			foreach (var batch in pendingCommands) {
				result.Add(batch.ToJson());
			}

			return result;
		}

		/// <summary>
		/// Each array element is rebuilt as a CommandBatch without promises, in the saved order.
		/// </summary>
		private static Queue<CommandBatch> DeserializePendingBatches(string serializedQueue,
			Dictionary<int, Func<JObject, IClientAsyncCommand>> commandDeserializers)
		{
			var input = JsonConvert.DeserializeObject<JArray>(Utils.ToStringFromBase64(serializedQueue));
			var batchCount = input.Count;
			var result = new Queue<CommandBatch>(batchCount);

			for (var i = 0; i < batchCount; i++)
			{
				result.Enqueue(new CommandBatch(JObject.FromObject(input[i]), commandDeserializers));
			}

			return result;
		}

		/// <summary>
		/// Decoding happens outside the try, so malformed input reaches the caller. An unknown code
		/// stops the loop: earlier notifications stay applied, later ones are skipped, and the
		/// error is only logged.
		/// </summary>
		public static void ProcessNotifications(string encodedServerNotifications, GameContext context)
		{
			var serverNotifications = JsonConvert.DeserializeObject<CommandPair[]>(Utils.ToStringFromBase64(encodedServerNotifications));
			try
			{
				for (var i = 0; i < serverNotifications.Length; i++)
				{
					var notificationCode = serverNotifications[i].code;
					Func<JObject, IClientNotification> deserializer;

					if (notificationDeserializers.TryGetValue(notificationCode, out deserializer))
					{
						var notification = deserializer(serverNotifications[i].command);
						notification.Process(context);
					}
					else
					{
						throw new ArgumentException("Invalid notification code: " + notificationCode);
					}
				}
			}
			catch (Exception ex)
			{
				Debug .LogError("Error processing notifications");
				Debug.LogException(ex);
			}
		}

		public void Pause() {
			if (paused) {
				Debug.LogWarning ("Command Queue already paused!");
				return;
			}

			paused = true;
			// Work queued before the pause is flushed with process(); commands issued after this
			// go to the pause batch.
			pauseBatch = new CommandBatch (server.clientVersion);
			process ();
		}

		public void Unpause() {
			if (!paused) {
				Debug.LogWarning ("Command Queue is not paused!");
				return;
			}

			if (pauseBatch.Count > 0) {
				pendingPauseBatch.Enqueue (pauseBatch);
				pauseBatch = new CommandBatch (server.clientVersion);
			}

			// Pause batches are appended after any existing pending batches, which keeps their
			// order. No send is started here; the next timer tick picks them up.
			foreach (var batch in pendingPauseBatch) {
				pendingBatches.Enqueue (batch);
			}
			pendingPauseBatch.Clear ();
			paused = false;
		}
	}
}

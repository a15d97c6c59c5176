/*
 * Holds an ordered group of commands with a matching queue of promises, and turns the group into
 * JSON for a request or for saved state. Batches rebuilt from JSON carry commands but no promises,
 * so the two queues can differ in length; ResolvePromises accounts for that gap when it settles
 * promises from a server's processed count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RentaLia.Server.Commands.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RSG;
using UnityCommon.Util;

namespace RentaLia.Client.Commands
{
	internal class CommandBatch : IEnumerable<IClientAsyncCommand>
	{
		/// <summary>
		/// Callers start a new batch once a batch holds this many commands, so the eleventh command
		/// goes into a fresh batch.
		/// </summary>
		public const int MaxBatchSize = 10;

		private Queue<IClientAsyncCommand> commands;
		private Queue<Promise> promises;

		public string clientVersion { get; private set; }
		/// <summary>
		/// Once set, it applies to the whole batch and is sent as a request header.
		/// </summary>
		public bool ignoreRequestNumber;

		public CommandBatch(string clientVersion)
		{
			this.clientVersion = clientVersion;
			commands = new Queue<IClientAsyncCommand>();
			promises = new Queue<Promise>();
		}

		public CommandBatch(string serializedQueue,
				Dictionary<int, Func<JObject, IClientAsyncCommand>> commandDeserializers)
			: this(JsonConvert.DeserializeObject<JObject>(Utils.ToStringFromBase64(serializedQueue)),
				commandDeserializers)
		{ }

		/// <summary>
		/// Promises are left empty here, because a deserialized batch has no caller waiting on its
		/// commands.
		/// </summary>
		public CommandBatch(JObject input, Dictionary<int, Func<JObject, IClientAsyncCommand>> commandDeserializers)
		{
			FromJson (input, commandDeserializers);
		}

		public int Count
		{
			get { return commands.Count; }
		}

		public void Enqueue(IClientAsyncCommand command, Promise promise)
		{
			commands.Enqueue(command);
			promises.Enqueue(promise);
		}

		public void Merge(CommandBatch other)
		{
			foreach (var c in other.commands)
				commands.Enqueue(c);

			foreach (var p in other.promises)
				promises.Enqueue(p);
		}

		public void Clear(string newClientVersion)
		{
			clientVersion = newClientVersion;
			commands.Clear();
			promises.Clear();
		}

		public int ResolvePromises(int responsesReceived, Exception failureException)
		{
			// Commands without promises are counted as already handled. Example: 10 commands and
			// 10 promises with 7 processed gives 7 to resolve; 10 commands and 0 promises gives a
			// negative count, and nothing is resolved.
			var promisesToResolve = responsesReceived - (commands.Count - promises.Count);

			// Remove Promises for those commands
			for (var i = 0; i < promisesToResolve; i++) {
				if (promises.Count <= 0) {
					break;
				}

				var promise = promises.Dequeue();

				if (promise.CurState == PromiseState.Pending) {
					promise.Resolve();
				}
			}

			// Any promise still queued belongs to a command the server did not process. It is
			// rejected if pending, and the count is returned so the caller can tell that the batch
			// only partly succeeded.
			if (promises.Count > 0) {
				var promisesLeft = promises.Count;
				foreach (var promise in promises) {
					if (promise.CurState == PromiseState.Pending) {
						promise.Reject(failureException);
					}
				}
				promises.Clear();
				return promisesLeft;
			}

			return promises.Count;
		}

		public JObject ToJson()
		{
			var result = new JObject();

			result.Add("clientVersion", clientVersion);

			// Each command is written with its code so that ReadCommand can pick the matching
			// deserializer on load.
			var commandObjects = commands.Select(x => new CommandPair { code = x.Code, command = JObject.FromObject(x) }).ToArray();
			result.Add("commands", JArray.FromObject(commandObjects));

			return result;

		}

		private void FromJson(JObject input,
			Dictionary<int, Func<JObject, IClientAsyncCommand>> commandDeserializers)
		{
			clientVersion = (string)input["clientVersion"];
			var commandObjects = input["commands"].ToObject<CommandPair[]>();
			commands = new Queue<IClientAsyncCommand>(commandObjects.Length);
			promises = new Queue<Promise>();

			foreach (var cObj in commandObjects)
			{
				commands.Enqueue(ReadCommand(cObj, commandDeserializers));
			}
		}

		public IEnumerator<IClientAsyncCommand> GetEnumerator()
		{
			return commands.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return commands.GetEnumerator();
		}

		/// <summary>
		/// An unknown code throws, so a saved queue holding a code that is no longer registered
		/// fails to load. Commands that implement IDeserializationPostProcessor get a PostProcess
		/// call after they are built.
		/// </summary>
		private static IClientAsyncCommand ReadCommand(CommandPair sCommand,
			Dictionary<int, Func<JObject, IClientAsyncCommand>> commandDeserializers)
		{
			var commandCode = sCommand.code;
			Func<JObject, IClientAsyncCommand> deserializer;

			if (commandDeserializers.TryGetValue(commandCode, out deserializer))
			{
				var command = deserializer(sCommand.command);
				if (command is IDeserializationPostProcessor) {
					((IDeserializationPostProcessor)command).PostProcess();
				}

				return command;
			}

			throw new ArgumentException("Invalid command code: " + commandCode);
		}
	}
}

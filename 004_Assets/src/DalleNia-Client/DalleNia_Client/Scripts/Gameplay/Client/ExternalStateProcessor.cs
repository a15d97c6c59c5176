/*
 * Keeps externally delivered states in two lists: unprocessed ones waiting for the game, and
 * processing ones already accepted or rejected. ReceiveStates decodes a base64 batch and appends
 * only states not already held in either list. Accept or Reject stamps a state and moves it from
 * the unprocessed list to the processing list, and RemoveState finally drops it by Code and id.
 * The wire and save format is a count, then for each state its Int32 code and a JSON string. The
 * code picks the deserializer registered through RegisterExternalStateAttribute when the class is
 * first used.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Reflection;

using RentaLia.Server.Commands.Shared;

namespace RentaLia.Client.Commands
{
    public class ExternalStateProcessor
    {
        /// <summary>
        /// States received but not yet accepted or rejected. GetStatesOfType reads only this list.
        /// </summary>
        private List<ExternalState> unprocessedState { get; set; }
        /// <summary>
        /// States already accepted or rejected, kept until RemoveState drops them. ReceiveStates
        /// still counts them as known, so they are not added again.
        /// </summary>
        private List<ExternalState> processingState { get; set; }

        /// <summary>
        /// Player-clock time of the last ReceiveStates call. It stays DateTime.MinValue when
        /// nothing was ever received or restored, and it is saved through ToBinary.
        /// </summary>
        public DateTime lastReceivedStateTime { get; private set; }

        public event Action NewStateReceived;

        /// <summary>
        /// Maps a state code to a function that reads one JSON string from the reader and builds
        /// the matching ExternalState subtype.
        /// </summary>
        private static Dictionary<int, Func<BinaryReader, ExternalState>> deserializers = new Dictionary<int, Func<BinaryReader, ExternalState>>();

        static ExternalStateProcessor()
        {
            // The registration method is looked up by its name string, so renaming
            // RegisterExternalState breaks the scan.
            MethodInfo method = typeof(ExternalStateProcessor).GetMethod("RegisterExternalState");

            // Every type in every loaded assembly is scanned, so a state type is registered only
            // if its assembly is loaded when this class is first used.
            Type[] types = AppDomain.CurrentDomain.GetAssemblies().SelectMany(x => x.GetTypes()).ToArray();

            foreach (Type type in types)
            {
                foreach (Attribute attr in type.GetCustomAttributes(false))
                {
                    if (attr is RegisterExternalStateAttribute)
                    {
                        // MakeGenericMethod throws if the type is not a concrete ExternalState
                        // with a parameterless constructor, and a duplicate code also throws.
                        // Either exception surfaces as a TypeInitializationException on first use
                        // of this class.
                        method.MakeGenericMethod(type).Invoke(null, new object[] { (attr as RegisterExternalStateAttribute).ExternalStateCode });
                    }
                }
            }
        }

        public static void RegisterExternalState<T>(int code) where T : ExternalState, new()
        {
            if (deserializers.ContainsKey(code))
                throw new Exception(string.Format("{0} can't be registered with code {1} because there is already an external state type with that code!", typeof(T).Name, code));

            // The reader sits just past the Int32 code; the lambda consumes the length-prefixed
            // JSON string that serializeStates wrote.
            deserializers[code] = (BinaryReader reader) =>
            {
                return JsonConvert.DeserializeObject<T>(reader.ReadString());
            };
        }

        /// <summary>
        /// With saved data, both lists and the receive time are rebuilt from the strings Serialize
        /// produced. Without it, the processor starts empty, with MinValue as the receive time.
        /// </summary>
        public ExternalStateProcessor(SerializableExternalState savedState = null)
        {
            unprocessedState = new List<ExternalState>();
            processingState = new List<ExternalState>();
            lastReceivedStateTime = DateTime.MinValue;

            if (savedState != null)
            {
                unprocessedState = DeserializeStates(savedState.unprocessedStates);
                processingState = DeserializeStates(savedState.processingStates);
                lastReceivedStateTime = DateTime.FromBinary(savedState.lastReceivedStateTime);
            }
        }

        public List<T> GetStatesOfType<T>() where T : ExternalState
        {
            // The as cast keeps subclasses of T and skips other states.
            return unprocessedState.Select(x => x as T).Where(x => x != null).ToList();
        }

        public List<T> GetProcessingStatesOfType<T>() where T : ExternalState
        {
            return processingState.Select(x => x as T).Where(x => x != null).ToList();
        }

        public void ReceiveStates(string encodedStates)
        {
            // The time is updated on every call, even when the batch holds nothing new.
            lastReceivedStateTime = DalleNia.PlayerTime.Now;

            List<ExternalState> newStates = DeserializeStates(encodedStates);

            // Except drops states equal by Code and id to one already held in either list, and it
            // also collapses duplicates inside the batch. Example: holding (code 2, id 5) and
            // receiving (2,5) and (2,6) adds only (2,6).
            IEnumerable<ExternalState> uniqueNewStates = newStates.Except(unprocessedState).Except(processingState);
            // NewStateReceived fires only when at least one state was added.
            if (uniqueNewStates.Any())
            {
                unprocessedState.AddRange(uniqueNewStates);

                if (NewStateReceived != null)
                    NewStateReceived();
            }
        }

        public void RemoveState(int code, ulong id)
        {
            // Only the processing list is searched, so a state must be accepted or rejected first.
            // An unprocessed state with the same code and id stays.
            processingState.RemoveAll(x => x.Code == code && x.id == id);
        }

        public void Accept<T>(T state, GameContext context) where T : ExternalState
        {
            // The state's own hook runs before the move, so the state is still in the unprocessed
            // list while its Accept logic executes.
            state.AcceptInternal(context);

            process(state, true);
        }

        public void Reject<T>(T state, GameContext context) where T : ExternalState
        {
            state.RejectInternal(context);

            process(state, false);
        }

        /// <summary>
        /// Produces the counterpart of the constructor's savedState argument.
        /// </summary>
        public SerializableExternalState Serialize()
        {
            SerializableExternalState serializedPlayer = new SerializableExternalState();

            serializedPlayer.unprocessedStates = serializeStates(unprocessedState);
            serializedPlayer.processingStates = serializeStates(processingState);
            serializedPlayer.lastReceivedStateTime = lastReceivedStateTime.ToBinary();

            return serializedPlayer;
        }

        /// <summary>
        /// Reads the Int32 count written by serializeStates, then that many code-plus-JSON entries.
        /// An unknown code throws ArgumentException and aborts the whole batch.
        /// </summary>
        public List<ExternalState> DeserializeStates(string serializeStates)
        {
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(serializeStates)))
            using (BinaryReader reader = new BinaryReader(ms))
            {
                int count = reader.ReadInt32();
                List<ExternalState> states = new List<ExternalState>(count);
                for (int i = 0; i < count; i++)
                {
                    ExternalState state = ReadExternalState(reader);
                    states.Add(state);
                }

               return states;
            }
        }

        private void process(ExternalState state, bool accepted)
        {
            // Remove matches by Equals, so any instance with the same Code and id is taken out of
            // the unprocessed list.
            unprocessedState.Remove(state);
            processingState.Add(state);
        }

        private string serializeStates(List<ExternalState> states)
        {
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                // Layout: Int32 count, then for each state its Int32 code and its JSON as a
                // BinaryWriter length-prefixed string. The bytes are returned as base64.
                writer.Write((Int32)states.Count);
                for (int i = 0; i < states.Count; i++)
                {
                    ExternalState command = states[i];
                    
                    // The code is written ahead of the JSON so ReadExternalState can pick the
                    // deserializer before parsing.
                    writer.Write((Int32)command.Code);
                    writer.Write(JsonConvert.SerializeObject(command));
                }

                return Convert.ToBase64String(ms.ToArray());
            }
        }

        private ExternalState ReadExternalState(BinaryReader reader)
        {
            int externalStateCode = reader.ReadInt32();

            Func<BinaryReader, ExternalState> deserializer;
            if (deserializers.TryGetValue(externalStateCode, out deserializer))
            {
                ExternalState state = deserializer(reader);
                // Types implementing IDeserializationPostProcessor get a hook after JSON
                // population, before the state is returned.
                if (state is IDeserializationPostProcessor)
                    (state as IDeserializationPostProcessor).PostProcess();
                return state;
            }

            throw new ArgumentException("Invalid command code: " + externalStateCode);
        }
    }
}

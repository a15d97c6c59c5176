/*
 * Base for state items received from outside, each identified by its Code and id. Accepting or
 * rejecting stamps processedTime with the player clock, then runs the subclass hook. Equality on
 * Code plus id lets batches of these states be deduplicated.
 */
using Newtonsoft.Json;
using RSG;
using System;

using RentaLia.Server.Commands.Shared;

namespace RentaLia.Client.Commands
{
    public abstract class ExternalState : ICodedSerializable
    {
        [JsonProperty]
        public ulong id { get; private set; }
        [JsonProperty]
        public DateTime? processedTime { get; private set; }


        public abstract int Code
        {
            get;
        }

        /// <summary>
        /// processedTime is set before the subclass hook runs, so Accept and Reject can already
        /// read it.
        /// </summary>
        public void AcceptInternal(GameContext context)
        {
            processedTime = DalleNia.PlayerTime.Now;
            Accept(context);
        }

        public void RejectInternal(GameContext context)
        {
            processedTime = DalleNia.PlayerTime.Now;
            Reject(context);
        }

        protected abstract void Accept(GameContext context);
        protected abstract void Reject(GameContext context);


        /// <summary>
        /// Two states are equal when both Code and id match, whatever their other fields or
        /// processedTime hold. GetHashCode uses the same two values, so hash-based set operations
        /// agree with Equals.
        /// </summary>
        public override bool Equals(object obj)
        {
            var state = obj as ExternalState;
            return state != null &&
                   state.Code == Code  &&
                   state.id == id;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = 17;
                // Example: Code 2 and id 5 give 17*31+2 = 529, then 529*31+5 = 16404. unchecked
                // lets large values wrap instead of throwing.
                hashCode = hashCode * 31 + Code.GetHashCode();
                hashCode = hashCode * 31 + id.GetHashCode();
                return hashCode;
            }
        }
    }
}

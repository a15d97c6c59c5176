/*
 * Serializable holder for the sent and the pending commands, each kept as one string.
 */
namespace RentaLia.Client.Commands
{
	using System;
    using UnityEngine;

    [Serializable]
    public class SerializableCommandQueue
    {
        public string sentCommands;
        public string pendingcommands;
    }
}

/*
 * Serializable holder for unprocessed and processing external states, kept as strings, plus the
 * last received state time.
 */
using System;
using UnityEngine;

namespace RentaLia.Client.Commands
{
    [Serializable]
    public class SerializableExternalState
    {
        public string unprocessedStates;
        public string processingStates;
        public long lastReceivedStateTime;
    }
}

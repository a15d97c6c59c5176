// Stand-in for the Tenjin attribution SDK: one instance per API key; it connects, keeps the user's opt-in, and queues
// the events and purchases it is given while connected and opted in (this device reaches no Tenjin service).
using System.Collections.Generic;

public static class Tenjin
{
    static readonly Dictionary<string, BaseTenjin> instances = new Dictionary<string, BaseTenjin>();

    public static BaseTenjin getInstance(string apiKey)
    {
        lock (instances)
        {
            if (!instances.TryGetValue(apiKey, out BaseTenjin instance)) instances[apiKey] = instance = new BaseTenjin(apiKey);
            return instance;
        }
    }
}

public class BaseTenjin
{
    public readonly string apiKey;
    public bool connected { get; private set; }
    public bool optedIn { get; private set; }
    public readonly List<string> queued = new List<string>();

    internal BaseTenjin(string apiKey) { this.apiKey = apiKey; }

    public void Connect() { connected = true; }
    public void OptIn() { optedIn = true; }
    public void SendEvent(string eventName) { Queue(eventName); }
    public void SendEvent(string eventName, string eventValue) { Queue(eventName + "=" + eventValue); }

    public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId, string receipt, string signature)
    {
        Queue("purchase " + productId + " " + quantity + " x " + unitPrice + " " + currencyCode);
    }

    void Queue(string entry)
    {
        lock (queued) if (connected && optedIn) queued.Add(entry);
    }
}

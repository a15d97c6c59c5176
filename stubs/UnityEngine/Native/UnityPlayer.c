/* Stand-in for the Unity runtime's native side: UnitySendMessage, which native plug-ins call to send a message to a
   GameObject by name. The UnityEngine stand-in registers the managed receiver (NativePlugins.cs), which hands the
   message to PlayerLoop.SendMessage; it reaches the object on the main loop. */
typedef void (*UnitySendMessageReceiver)(const char *obj, const char *method, const char *msg);

static UnitySendMessageReceiver receiver;

void UnityPlayer_SetSendMessageReceiver(UnitySendMessageReceiver r) { receiver = r; }

void UnitySendMessage(const char *obj, const char *method, const char *msg)
{
    if (receiver) receiver(obj, method, msg ? msg : "");
}

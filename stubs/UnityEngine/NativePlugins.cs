// Stand-in for the Unity runtime's side of native plug-ins: it registers the receiver of UnitySendMessage (in the
// native libUnityPlayer.so, stubs/UnityEngine/Native) that hands each message to PlayerLoop.SendMessage.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    static class NativePlugins
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void Receiver(IntPtr obj, IntPtr method, IntPtr msg);

        static readonly Receiver receiver = (obj, method, msg) =>
            PlayerLoop.SendMessage(Marshal.PtrToStringUTF8(obj), Marshal.PtrToStringUTF8(method), Marshal.PtrToStringUTF8(msg));

        [DllImport("UnityPlayer")]
        static extern void UnityPlayer_SetSendMessageReceiver(Receiver receiver);

        [ModuleInitializer]
        internal static void Register()
        {
            try { UnityPlayer_SetSendMessageReceiver(receiver); }
            catch (DllNotFoundException) { }
        }
    }
}

// Stand-in for UnityEngine.AndroidJNI and jvalue: this device has no Java VM, so no class is found (a null reference),
// calls do nothing and return defaults.
using System;

namespace UnityEngine
{
    public struct jvalue
    {
        public bool z;
        public int i;
        public IntPtr l;
    }

    public static class AndroidJNI
    {
        public static IntPtr FindClass(string name) { return IntPtr.Zero; }
        public static IntPtr NewLocalRef(IntPtr obj) { return obj; }
        public static void DeleteLocalRef(IntPtr obj) { }
        public static IntPtr NewStringUTF(string bytes) { return IntPtr.Zero; }
        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig) { return IntPtr.Zero; }
        public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { }
        public static string CallStaticStringMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { return null; }
    }
}

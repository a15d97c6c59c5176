// Stand-in for UnityEngine.AndroidJNI and jvalue: this device has no Java VM. The only Java classes it finds are those
// that an SDK's stand-in registers (RegisterClass, e.g. stubs/NewsFlash), whose static methods it calls with the
// arguments that their signatures name (strings, ints, booleans); any other class is not found (a null reference), and
// calls on it do nothing and return defaults.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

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
        static readonly Dictionary<string, Dictionary<string, Func<object[], object>>> classes = new Dictionary<string, Dictionary<string, Func<object[], object>>>();
        static readonly Dictionary<long, object> refs = new Dictionary<long, object>();
        static long nextRef;

        // A Java class of an SDK's stand-in: its static methods by name.
        internal static void RegisterClass(string name, Dictionary<string, Func<object[], object>> staticMethods)
        {
            lock (classes) classes[name] = staticMethods;
        }

        static IntPtr Ref(object value)
        {
            if (value == null) return IntPtr.Zero;
            lock (refs)
            {
                refs[++nextRef] = value;
                return new IntPtr(nextRef);
            }
        }

        static object Deref(IntPtr handle)
        {
            lock (refs) return refs.TryGetValue(handle.ToInt64(), out object value) ? value : null;
        }

        public static IntPtr FindClass(string name)
        {
            lock (classes) return Ref(classes.TryGetValue(name, out var methods) ? methods : null);
        }
        public static IntPtr NewLocalRef(IntPtr obj) { return obj; }
        public static void DeleteLocalRef(IntPtr obj) { lock (refs) refs.Remove(obj.ToInt64()); }
        public static IntPtr NewStringUTF(string bytes) { return Ref(bytes); }

        public static IntPtr GetStaticMethodID(IntPtr clazz, string name, string sig)
        {
            var methods = Deref(clazz) as Dictionary<string, Func<object[], object>>;
            return Ref(methods != null && methods.TryGetValue(name, out var method) ? new KeyValuePair<string, Func<object[], object>>(sig, method) : (object)null);
        }

        // The arguments as the method's signature reads them: L…; an object (a string here), I an int, Z a boolean.
        static object Call(IntPtr methodID, jvalue[] args)
        {
            if (!(Deref(methodID) is KeyValuePair<string, Func<object[], object>> method)) return null;
            var kinds = Regex.Matches(method.Key.Substring(1, method.Key.IndexOf(')') - 1), @"\[*(L[^;]*;|.)").Select(m => m.Value[0]).ToArray();
            return method.Value(kinds.Select((kind, i) => kind == 'I' ? args[i].i : kind == 'Z' ? args[i].z : Deref(args[i].l)).ToArray());
        }

        public static void CallStaticVoidMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { Call(methodID, args); }
        public static string CallStaticStringMethod(IntPtr clazz, IntPtr methodID, jvalue[] args) { return Call(methodID, args) as string; }
    }
}

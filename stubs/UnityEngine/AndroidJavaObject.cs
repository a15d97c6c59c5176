// Stand-in for UnityEngine.AndroidJavaObject and AndroidJavaClass: this device has no Java VM, so a Java class or object
// holds nothing; its fields read as defaults and its methods do nothing and return defaults. The one exception is what
// every Unity player on Android has: UnityPlayer.currentActivity, whose package manager gives the package's info
// (versionName: Application.version).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        readonly Dictionary<string, Func<object>> methods = new Dictionary<string, Func<object>>();

        public AndroidJavaObject(string className, params object[] args)
        {
            if (className == "com.unity3d.player.UnityPlayer") fields["currentActivity"] = Activity();
        }

        static AndroidJavaObject Activity()
        {
            var info = new AndroidJavaObject("android.content.pm.PackageInfo");
            info.fields["versionName"] = Application.version;
            var packageManager = new AndroidJavaObject("android.content.pm.PackageManager");
            packageManager.methods["getPackageInfo"] = () => info;
            var activity = new AndroidJavaObject("android.app.Activity");
            activity.methods["getPackageManager"] = () => packageManager;
            activity.methods["getPackageName"] = () => new AndroidJavaObject("java.lang.String");
            return activity;
        }

        public T Get<T>(string fieldName) { return fields.TryGetValue(fieldName, out object value) ? (T)value : default(T); }
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) { return methods.TryGetValue(methodName, out Func<object> method) ? (T)method() : default(T); }
        public T GetStatic<T>(string fieldName) { return Get<T>(fieldName); }
        public void CallStatic(string methodName, params object[] args) { }
        public T CallStatic<T>(string methodName, params object[] args) { return default(T); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

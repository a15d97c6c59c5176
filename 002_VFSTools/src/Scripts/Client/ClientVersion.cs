/*
 * A ScriptableObject holding a revision number, loaded once from a Resources asset named
 * "version". Its static helpers read the app's version name and version code from the Android
 * package manager through Unity's JNI bridge.
 */
using System;
using Sirenix.OdinInspector;
using UnityCommon;
using UnityEngine;
using UnityEngine.Networking;

[HideMonoScript]
public class ClientVersion : ScriptableObject
{
    static ClientVersion instance = null;
    const string VERSION_FILE = "version";
    
    [SVNRevision]
    public int revision = 0;
    
    public static string GetClientVersionString()
    {
        // This walks UnityPlayer.currentActivity to its PackageManager and calls getPackageInfo
        // for this package with flags 0. Each Java proxy is then disposed to release its JNI
        // reference.
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");

        AndroidJavaObject packageName = currentActivity.Call<AndroidJavaObject>("getPackageName");
        AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo",packageName,0);
        string versionName = packageInfo.Get<string>("versionName");
        packageInfo.Dispose();

        packageName.Dispose();

        packageManager.Dispose();
        currentActivity.Dispose();
        unity.Dispose();
        return versionName;
    }
    
    public static string GetClientBuild()
    {
        AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");

        AndroidJavaObject packageName = currentActivity.Call<AndroidJavaObject>("getPackageName");

        AndroidJavaObject packageInfo = packageManager.Call<AndroidJavaObject>("getPackageInfo",packageName,0);
        // versionCode is an int and is returned as text, so 42 becomes "42".
        int versionName = packageInfo.Get<int>("versionCode");
        packageInfo.Dispose();

        packageName.Dispose();

        packageManager.Dispose();
        currentActivity.Dispose();
        unity.Dispose();
        return String.Format("{0}", versionName);
    }

    public static ClientVersion Instance
    {
        get
        {
            // ReferenceEquals bypasses Unity's overloaded null check. If Resources.Load finds no
            // asset, instance stays null and the next access tries to load again.
            if (object.ReferenceEquals(instance, null))
            {
                instance = Resources.Load<ClientVersion>(VERSION_FILE);
            }
            return instance;
        }
    }

    public static int Revision
    {
        get
        {
            var version = Instance;
            // This needs the version asset to exist under a Resources folder, because Instance is
            // dereferenced without a check.
            return version.revision;
        }
    }
}

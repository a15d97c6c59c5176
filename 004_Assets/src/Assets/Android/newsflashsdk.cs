/*
 * Bridges Unity C# code to an Android Java cross-promotion library through JNI. Init runs once per
 * process and passes the current Unity activity, game name and platform to the static init method
 * of the delegate Java class. Each other method finds a Java class by its slash-separated path,
 * resolves a static method by its JNI signature, packs the arguments into a jvalue array, makes
 * the call and deletes its local references. Exceptions are caught and logged, so callers never
 * see them, and GetNativeJson returns an empty string when it fails. The static initialized flag
 * is the only shared state.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public class NewsFlash : MonoBehaviour
{
	//------shared------
	static bool initialized = false;

	/// <summary>
	/// Both class paths use the slash-separated form that AndroidJNI.FindClass takes.
	/// </summary>
	private static readonly string crosspromoRef = "com/rentalia/newsflash/CrossPromo";
    private static readonly string CrossPromoDelegateRef = "com/rentalia/newsflash/CrossPromoUnityDelegate";
	
    public static void Init(string gameName, string platform)
    {
        if (initialized)
        {
            return;
        }
        // The flag is set before the try block, so if the Java init throws, later Init calls still
        // return early and the call is not retried.
        initialized = true;

        try
        {
			// Unity's player class holds the running Activity in its static field currentActivity,
			// and that Activity becomes the first argument of the Java init method.
			AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaClass cls_CrossPromoDelegate = new AndroidJavaClass(CrossPromoDelegateRef);
			cls_CrossPromoDelegate.CallStatic("init", obj_Activity, gameName, platform);
        }
        catch (System.Exception e)
        {
            Debug.LogFormat("Native Java Exception: {0}", e.Message);
        }
        // This sits outside the try block, so it runs whether or not the Java init call succeeded.
        SetLogLevel(4);
    }

    public static void GiveDataTrackingConsent(bool hasConsemt)
    {
        try
        {
            IntPtr cls_CrossPromo = AndroidJNI.FindClass(NewsFlash.crosspromoRef);
            IntPtr obj_cls_CrossPromo = AndroidJNI.NewLocalRef(cls_CrossPromo);
            // "(Z)V" is the JNI signature for one boolean parameter and a void return, which is
            // why the value goes into the z slot of the jvalue.
            IntPtr methodId  = AndroidJNI.GetStaticMethodID(obj_cls_CrossPromo, "giveDataTrackingConsent", "(Z)V");

            jvalue[] jval = new jvalue[1];
            jval[0] = new jvalue();
            jval[0].z = hasConsemt;

			AndroidJNI.CallStaticVoidMethod(obj_cls_CrossPromo, methodId, jval);
            AndroidJNI.DeleteLocalRef(cls_CrossPromo);
            AndroidJNI.DeleteLocalRef(obj_cls_CrossPromo);
            
        }catch(System.Exception e)
        {
            Debug.LogErrorFormat("Native Java Exception: {0}", e.Message);
        }
    }

    public static void SetLogLevel(int level)
    {
    }

    //NEWS FLASH FUNCTIONS
    public static void Load(string placement, string parameters)
    {
        try
        {
			IntPtr cls_CrossPromo = AndroidJNI.FindClass(NewsFlash.crosspromoRef);
			IntPtr obj_cls_CrossPromo = AndroidJNI.NewLocalRef(cls_CrossPromo);
			// The signature takes two Java Strings and returns void, so each argument is turned
			// into a Java string with NewStringUTF and stored in the l (object) slot.
			IntPtr methodId = AndroidJNI.GetStaticMethodID(obj_cls_CrossPromo, "load", "(Ljava/lang/String;Ljava/lang/String;)V");

			jvalue[] jval = new jvalue[2];
			jval[0] = new jvalue();
			jval[0].l = AndroidJNI.NewStringUTF(placement);
			jval[1] = new jvalue();
			jval[1].l = AndroidJNI.NewStringUTF(parameters);
			
			AndroidJNI.CallStaticVoidMethod(obj_cls_CrossPromo, methodId, jval);
			AndroidJNI.DeleteLocalRef(cls_CrossPromo);
			AndroidJNI.DeleteLocalRef(obj_cls_CrossPromo);

        }
        catch (System.Exception e)
        {
            Debug.LogErrorFormat("Native Java Exception: {0}", e.Message);
        }
    }

    public static string GetNativeJson(string placement)
    {
        try
        {
			IntPtr cls_CrossPromo = AndroidJNI.FindClass(NewsFlash.crosspromoRef);
			IntPtr obj_cls_CrossPromo = AndroidJNI.NewLocalRef(cls_CrossPromo);
			// Unlike the other calls, this method returns a java.lang.String, and
			// CallStaticStringMethod converts it into a managed string.
			IntPtr methodId = AndroidJNI.GetStaticMethodID(obj_cls_CrossPromo, "getJsonData", "(Ljava/lang/String;)Ljava/lang/String;");

			jvalue[] jval = new jvalue[1];
			jval[0] = new jvalue();
			jval[0].l = AndroidJNI.NewStringUTF(placement);

			string natAdString = AndroidJNI.CallStaticStringMethod(obj_cls_CrossPromo, methodId, jval);

			AndroidJNI.DeleteLocalRef(cls_CrossPromo);
			AndroidJNI.DeleteLocalRef(obj_cls_CrossPromo);
			
            return natAdString;
            
        }
        catch (System.Exception e)
        {
            Debug.LogErrorFormat("Native Java Exception: {0}", e.Message);
        }

        // Reached only after an exception was caught, so an empty string tells the caller the
        // fetch failed.
        return string.Empty;
    }

    public static void reportAdClicked(string placement, int uniqueId)
    {
        try
        {
            IntPtr cls_CrossPromoDelegate = AndroidJNI.FindClass(CrossPromoDelegateRef);
            IntPtr obj_cls_CrossPromoDelegate = AndroidJNI.NewLocalRef(cls_CrossPromoDelegate);
            // The signature takes the int first and the String second, so jval has to be filled as
            // uniqueId then placement, the reverse of the C# parameter order.
            IntPtr methodId = AndroidJNI.GetStaticMethodID(obj_cls_CrossPromoDelegate, "reportNativeAdClick", "(ILjava/lang/String;)V");
			
			jvalue[] jval = new jvalue[2];
			jval[0] = new jvalue();
			jval[0].i = uniqueId;
			jval[1] = new jvalue();
			jval[1].l = AndroidJNI.NewStringUTF(placement);
			
			AndroidJNI.CallStaticVoidMethod(obj_cls_CrossPromoDelegate, methodId, jval);
            AndroidJNI.DeleteLocalRef(cls_CrossPromoDelegate);
            AndroidJNI.DeleteLocalRef(obj_cls_CrossPromoDelegate);
        }
        catch(System.Exception e)
        {
            Debug.LogErrorFormat("Native Java Exception: {0}", e.Message);
        }
    }

    /// <summary>
    /// Works the same way as reportAdClicked but calls the Java method reportNativeAdImpression.
    /// </summary>
    public static void reportAdImpression(string placement, int uniqueId)
    {
        try
        {
			IntPtr cls_CrossPromoDelegate = AndroidJNI.FindClass(CrossPromoDelegateRef);
			IntPtr obj_cls_CrossPromoDelegate = AndroidJNI.NewLocalRef(cls_CrossPromoDelegate);
			IntPtr methodId = AndroidJNI.GetStaticMethodID(obj_cls_CrossPromoDelegate, "reportNativeAdImpression", "(ILjava/lang/String;)V");

			jvalue[] jval = new jvalue[2];
			jval[0] = new jvalue();
			jval[0].i = uniqueId;
			jval[1] = new jvalue();
			jval[1].l = AndroidJNI.NewStringUTF(placement);

			AndroidJNI.CallStaticVoidMethod(obj_cls_CrossPromoDelegate, methodId, jval);
            AndroidJNI.DeleteLocalRef(cls_CrossPromoDelegate);
            AndroidJNI.DeleteLocalRef(obj_cls_CrossPromoDelegate);
        }
        catch(System.Exception e)
        {
            Debug.LogErrorFormat("Native Java Exception: {0}", e.Message);
        }
    }

}

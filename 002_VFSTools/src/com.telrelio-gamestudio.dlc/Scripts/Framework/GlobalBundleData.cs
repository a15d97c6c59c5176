/*
 * A project-wide asset at Assets/GlobalBundleData.asset that maps bundle names to flags. The flags
 * cover server-only, preloaded, dynamic or forced unloading, and whether the bundle is required.
 */
using System;
using UnityCommon;
using UnityCommon.Util;

namespace DLC
{
    public class GlobalBundleData : SingletonScriptableObjectWithPath<GlobalBundleData>, IScriptablePath {
        [Serializable]
        public class BundlePropertyDictionary : UDictionary<string, BundleProperty> { }
        [Serializable]
        public class BundleProperty {
            public bool serverOnly;
            public bool preloaded;
            public bool dynamicUnload;
            public bool forcedUnload;
            /// <summary>
            /// A bundle counts as required unless this flag is cleared.
            /// </summary>
            public bool required = true; 
        }

        public BundlePropertyDictionary bundleProperties = new();
        public string ScriptableObjectPath
        {
            get { return "Assets/GlobalBundleData.asset"; }
        }

        public BundleProperty GetProperty(string bundle) {
            if (bundleProperties.TryGetValue(bundle, out var value)) {
                return value;
            }

            // An unknown bundle name returns null rather than a default BundleProperty, so callers
            // must check the result.
            return null;
        }
    }
}

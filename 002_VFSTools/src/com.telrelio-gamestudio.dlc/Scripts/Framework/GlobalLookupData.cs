/*
 * A serialized lookup table from a string key to a GUID record that holds an asset's path, bundle
 * index and AssetId. It also carries a version number and the list of BundleInfo entries.
 */
using System;
using System.Collections.Generic;
using UnityCommon;
using UnityCommon.Util;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DLC
{
    
    public class GlobalLookupData : ScriptableObject {
        [Serializable] public class GUID {
            public string key;
            public string path;
            public int bundleIndex;
            public DLCAsset.AssetId assetId;
        }

        [Serializable]
        public class GUIDDictionary : UDictionary<string, GUID> { }

        public uint version;
        public List<BundleInfo> bundleInfo = new();

        public GUIDDictionary GUIDS = new GUIDDictionary();

        public GUID GetPath(string guid)
        {
            if (GUIDS.TryGetValue(guid, out GUID value))
            {
                return value;
            }

            // A missing key returns null, because GUID is a class.
            return default(GUID);
        }
    }
}

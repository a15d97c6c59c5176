/*
 * The base ScriptableObject for DLC assets, each carrying a serialized AssetId. AssetId is a
 * struct around a 64-bit number, where 0 means no asset. Ids convert implicitly to and from long,
 * and a string can be turned into an id by hashing it with Hash64.
 */
using System;
using Sirenix.OdinInspector;
using UnityCommon.Service;
using UnityEngine;
using Util;

namespace DLC
{
    [Serializable]
    public abstract class DLCAsset : ScriptableObject
    {
        /// <summary>
        /// This is the hidden raw field; Id below shows the same value read-only in the inspector.
        /// </summary>
        [HideInInspector]
        public AssetId __asset_id;

        /// <summary>
        /// An id to uniquely identify this asset. Useful if you're implementing persistance.
        /// </summary>
        [LabelText("Asset ID"), PropertyOrder(-100), ShowInInspector]
        public long Id
        {
            get { return __asset_id.__id; }
        }

        [Serializable]
        public struct AssetId
        {
            [HideLabel]
            [DisplayAsString]
            public long __id;

            public bool IsNull
            {
                // Zero is both the unset value and the struct default.
                get { return __id == 0; }
            }

            public static implicit operator long (AssetId value)
            {
                return value.__id;
            }

            public static implicit operator AssetId(long value)
            {
                return new AssetId {__id = value};
            }

            public static implicit operator AssetId(string guid)
            {
                // A null or empty string maps to 0, a null id. Any other string goes through
                // Hash64, so the same string always gives the same id.
                return new AssetId {__id = !string.IsNullOrEmpty(guid) ? guid.Hash64() : 0};
            }

            public override bool Equals(object obj)
            {
                if (obj is AssetId)
                {
                    // Only another AssetId can match. A boxed long with the same value compares
                    // false, because implicit conversions do not apply to an object parameter.
                    return Equals(__id, ((AssetId)obj).__id);
                }

                return false;
            }

            public override int GetHashCode()
            {
                return __id.GetHashCode();
            }
        }
    }
}

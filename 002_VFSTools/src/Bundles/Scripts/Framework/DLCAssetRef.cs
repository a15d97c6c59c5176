/*
 * A serializable reference to a DLCAsset that stores only its AssetId and resolves the asset
 * lazily through the subclass's getRunTimeData, caching what it gets back. Setting AssetID to a
 * different id drops the cached asset. Setting Object either copies the asset's own id or, for
 * null, resets the id to zero. Equality and hashing look only at the numeric id.
 */
using System;
using Object = System.Object;
using Sirenix.OdinInspector;
using UnityEngine;

namespace DLC
{
    public abstract class DLCAssetRefBase {
        /// <summary>
        /// The non-generic base lets callers read or set the id and clone a reference without
        /// knowing T.
        /// </summary>
        abstract public DLCAsset.AssetId AssetID { get; set; }
        abstract public DLCAssetRefBase clone();
    }

    [Serializable]
    public abstract class DLCAssetRef<T> : DLCAssetRefBase where T : DLCAsset
    {
        [SerializeField]
        private DLCAsset.AssetId assetId = new();

        public override DLCAsset.AssetId AssetID
        {
            get {return assetId; }
            set
            {
                // Only a changed id clears the cache, so assigning the same id keeps the loaded
                // asset and avoids another getRunTimeData call.
                if(!assetId.Equals(value)) {
                    obj = null;
                }
                assetId = value;
            }
        }

        /// <summary>
        /// This field is private without SerializeField, so Unity does not serialize it. After
        /// deserialization it starts null and the getter reloads it from assetId.
        /// </summary>
        private T obj;

        [ShowInInspector]
        [ValidateInput("CheckBundle", null, InfoMessageType.Error)]
        public T Object {
            get {
                // The getter loads only when an id is set and nothing is cached. If getRunTimeData
                // returns null, the next read tries again.
                if (!assetId.IsNull && obj == null) {
                    obj = this.getRunTimeData(assetId);
                }
                return obj;
            }
            set {
                obj = value;
                // Assigning null resets the id to zero, so later reads return null without calling
                // getRunTimeData.
                if (obj == null) {
                    assetId = new DLCAsset.AssetId();
                }
                else {
                    this.assetId = obj.__asset_id;
                }
            }
        }

        //isnull checks if there is really no asset assigned and null coalesces the assetId IsNull till we are sure the Id is not garbage
        public bool IsNull
        {
            // Reading Object here can call getRunTimeData, so checking IsNull may load the asset.
            get { return assetId.Equals(string.Empty) || object.ReferenceEquals(Object, null); }
        }

        public DLCAssetRef() { }


        //Note: not meant to be Serialized
        public DLCAssetRef(DLCAsset.AssetId assetId) { this.assetId = assetId; obj = null; }

        /// <summary>
        /// This goes through the Object setter, so assetId is taken from the asset's __asset_id.
        /// </summary>
        public DLCAssetRef(T obj) { assetId = new DLCAsset.AssetId(); this.obj = null; Object = obj; }
        
        public override bool Equals(object obj)
        {
            // Two references are equal when their __id values match, whatever each has cached. Any
            // other type falls back to base reference equality.
            if (obj != null && obj is DLCAssetRef<T>)
            {
                DLCAssetRef<T> other = obj as DLCAssetRef<T>;

                return this.AssetID.__id == other.AssetID.__id;
            }
            
            return base.Equals(obj);
        }

        public static bool operator==(DLCAssetRef<T> left, DLCAssetRef<T> right)
        {
            // Two nulls are equal and one null is unequal. ReferenceEquals is used so these checks
            // do not re-enter this operator.
            if (object.ReferenceEquals(left, null) && object.ReferenceEquals(right, null)) {
                return true;
            }
            if (!object.ReferenceEquals(left, null) && !object.ReferenceEquals(right, null) && left.Equals(right)) {
                return true;;
            }
            return false;
        }

        public static bool operator !=(DLCAssetRef<T> left, DLCAssetRef<T> right) 
        {
            return !(left == right);
        }
        
        public override int GetHashCode()
        {
            // This hashes the same __id that Equals compares, so equal references hash alike.
            return AssetID.__id.GetHashCode();
        }
        
        /// <summary>
        /// Subclasses map an id to the live asset. The Object getter calls this when it has no
        /// cached value.
        /// </summary>
        public abstract T getRunTimeData(DLCAsset.AssetId assetId);
    }
}

/*
 * Serializable per-bundle record holding a bundle name, a preload flag and a load order that
 * defaults to int.MaxValue.
 */
using System;
using UnityEngine;

namespace DLC
{
    [Serializable]
    public class BundleInfo {
        public string bundleName;
        public bool preload;

        public int loadOrder = int.MaxValue;
    }
}

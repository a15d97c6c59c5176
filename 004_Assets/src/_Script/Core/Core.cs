/*
 * Closes the generic ObjectRef and UDictionary over concrete types as [Serializable] classes:
 * AudioClipRef refers to an AudioClip, and StatusEffectsDict maps each status effect to an
 * ElementEffectsDict, which in turn maps ability elements to GameObjects.
 */
using System;
using UnityCommon.Util; // UDictionary
using UnityEngine;
using DalleNia.State; // GameAbilityData
using DLC; // ObjectRef

namespace DalleNia {
    [Serializable] public class AudioClipRef : ObjectRef<AudioClip> {}
    [Serializable] public class StatusEffectsDict : UDictionary<GameAbilityData.StatusEffect, ElementEffectsDict> {}
    [Serializable] public class ElementEffectsDict : UDictionary<GameAbilityData.AbilityElement, GameObject> {}
}

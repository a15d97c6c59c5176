/*
 * Inspector-edited asset that pairs a level's scene reference with a float arena camera offset.
 */
using FullInspector;
using Sirenix.OdinInspector;
using DalleNia.Shared;
using UnityEngine;

namespace DalleNia
{
    [HideMonoScriptAttribute]
    public class LevelData : ScriptableObject
    {
		[SceneKey]
        public SceneRef scene;

		public float arenaCameraOffset;
    }
}

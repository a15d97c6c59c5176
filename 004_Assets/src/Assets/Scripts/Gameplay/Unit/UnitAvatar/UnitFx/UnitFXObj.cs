/*
 * Effect object holding screen-shake settings. On wake it makes sure an object with an AudioSource
 * also carries AudioMixerGroupResolver and DuplicateAudioFilter.
 */
using UnityEngine;

namespace DalleNia
{
	public class UnitFXObj : MonoBehaviour {
		
		public float screenShakeDelay;
		public float screenShakeDuration;
		public float screenShakeIntensity;

		public void Awake()
		{
			if(GetComponent<AudioSource> () != null)
			{
				// Each component is added only when absent, so neither is duplicated.
				if(gameObject.GetComponent<AudioMixerGroupResolver>() == null)
					gameObject.AddComponent<AudioMixerGroupResolver>();

				if(gameObject.GetComponent<DuplicateAudioFilter>() == null)
					gameObject.AddComponent<DuplicateAudioFilter>();
			}
		}
	}
}

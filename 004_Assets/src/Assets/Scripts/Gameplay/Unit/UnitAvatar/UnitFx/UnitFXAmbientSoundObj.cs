/*
 * Plays, on the attached AudioSource, the first clip in soundFX whose name equals the requested
 * name.
 */
using UnityEngine;

namespace DalleNia
{
	public class UnitFXAmbientSoundObj : MonoBehaviour
	{
		public AudioClip[] soundFX;
		AudioSource audiosource;

		public void Awake ()
		{

		}

		// Use this for initialization
		public void Start ()
		{
			audiosource = GetComponent<AudioSource> ();
		}

		private void PlaySoundFX (string soundFXName)
		{

			// Returns after the first match; when no name matches, nothing plays.
			foreach ( AudioClip ac in soundFX ) {
				if( ac.name == soundFXName)
				{
					audiosource.clip = ac;
					audiosource.Play();
					return;
				}
			}
		}
	}
}

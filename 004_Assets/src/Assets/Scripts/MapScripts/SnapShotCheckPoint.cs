/*
 * Holds two audio mixer snapshots and a local game manager reference, assigned through Unity
 * serialization.
 */
using DalleNia;
using UnityEngine;
using UnityEngine.Audio;

public class SnapShotCheckPoint : MonoBehaviour
{
    [SerializeField]
    public AudioMixerSnapshot combatSnapShot = default(AudioMixerSnapshot);

    public AudioMixerSnapshot transitionSnapshot;
    public GameManager_Local gameManagerLocal;

    void OnTriggerEnter(Collider coll)
    {
    }
}

/*
 * Picks a looping music clip for the crate type and hands it to the MusicManager singleton with no
 * fade and a 14.4-second loop time. Awake plays right away using whatever crate type is stored at
 * that moment, which is the enum default unless SetCrateType ran earlier. A later SetCrateType
 * changes nothing audible until SetupLootMusic is called again.
 */
using UnityEngine;
using DG.Tweening;
using DalleNia;
using DalleNia.Shared;
using UnityCommon;
using UnityCommon.Singleton;

public class LootMusicHolder : MonoBehaviour {
    public AudioClip loot_wooden_music;
    public AudioClip loot_supply_music;
    public AudioClip loot_basic_music;
    public AudioClip loot_common_music;
    public AudioClip loot_awesome_music;
    public AudioClip loot_epic_music;
    public AudioClip loot_megaepic_music;
    CrateType crateType;

    void Awake() {
        SetupLootMusic();
    }

    public void SetCrateType(CrateType cratetype) {
        crateType = cratetype;
    }

    public void SetupLootMusic() {
        AudioClip lootMusic = null;
        switch (crateType) {
            case CrateType.WOODEN: lootMusic = loot_wooden_music; break;
            case CrateType.SUPPLY: lootMusic = loot_supply_music; break;
            case CrateType.BASIC: lootMusic = loot_basic_music; break;
            case CrateType.COMMON: lootMusic = loot_common_music; break;
            case CrateType.AWESOME: lootMusic = loot_awesome_music; break;
            case CrateType.EPIC: lootMusic = loot_epic_music; break;
            case CrateType.MEGA_EPIC: lootMusic = loot_megaepic_music; break;
            // Any crate type without its own case falls back to the wooden clip.
            default: lootMusic = loot_wooden_music; break;
        }
        MusicManager.MusicClip lootMusicClip = new MusicManager.MusicClip(lootMusic, true);
        lootMusicClip.fadeTime = 0f;
        lootMusicClip.loopTime = 14.4f;
        SingletonBehaviour<MusicManager>.Instance.Play(lootMusicClip);
    }

    public void StopMusic() {
        SingletonBehaviour<MusicManager>.Instance.Stop();
    }
}

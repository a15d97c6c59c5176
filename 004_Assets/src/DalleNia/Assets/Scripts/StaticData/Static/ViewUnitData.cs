using System;
using DLC;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewUnitData
    {
        public PrefabRef avatarPrefab;
        public MaterialRef[] enemyMaterials;
        public float visualScale = 1f;
        public SpriteRef profileSprite;
        public SpriteRef dialogSprite;
        public SpriteRef tokenSprite;
        public SpriteRef eventTokenSprite;
        public SpriteRef specialAttackIcon;
        public AudioClipRef soundFX_intro;
        public AudioClipRef soundFX_victory;
        public AudioClipRef soundFX_chargeAttack;
        public AudioClipRef soundFX_death;
        public AudioClipRef[] soundFX_basicAttack;
    }
}

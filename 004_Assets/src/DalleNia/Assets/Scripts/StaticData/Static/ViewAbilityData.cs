using System;
using DLC;
using UnityEngine;

namespace DalleNia
{
    [Serializable]
    public class ViewAbilityData
    {
        public SpriteRef sprite;
        public PrefabRef onHitAttachUnitFXObj;
        public PrefabRef onHitBaseUnitFXObj;
        public PrefabRef onGroundUnitFXObj;
        public PrefabRef onSourceFXObj;
        public PrefabRef onHitAttachUnitFXObj_enemy;
        public PrefabRef onHitBaseUnitFXObj_enemy;
        public PrefabRef onGroundUnitFXObj_enemy;
        public PrefabRef onSourceFXObj_enemy;
    }
}

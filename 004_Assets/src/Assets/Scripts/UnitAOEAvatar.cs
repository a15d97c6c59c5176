/*
 * Removing an AOE unit avatar stops its particles, unregisters its Id, then destroys it after
 * delayTime.
 */
using UnityEngine;
using RSG;
using DalleNia;

public class UnitAOEAvatar : UnitAvatar {
    public override void RemoveUnit(float delayTime = 0.0f)
    {
        this.StopParticleFX();
        GameManager_Local.Instance.RemoveUnitAvatar(this.Id);

        Object.DestroyObject(gameObject,delayTime);
    }
}

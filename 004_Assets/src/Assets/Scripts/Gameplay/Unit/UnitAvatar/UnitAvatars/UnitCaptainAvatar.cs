using UnityEngine;
using DalleNia;

public class UnitCaptainAvatar : UnitAvatar
{
    /// <summary>
    /// Unregisters from the local game manager first, then destroys the object after delayTime
    /// seconds.
    /// </summary>
    public override void RemoveUnit(float delayTime = 0.0f)
    {
        DalleNia.GameManager_Local.Instance.RemoveUnitAvatar( Id );
		GameObject.DestroyObject(gameObject, delayTime);		
	}

    public override void UpdatePosition(Vector3 lastPosition, Vector3 currentPosition, float alpha)
    {
        //we don't interpolate from last from to current position since it's a captain 
        //the captain is just a copy of our local player
    }
}

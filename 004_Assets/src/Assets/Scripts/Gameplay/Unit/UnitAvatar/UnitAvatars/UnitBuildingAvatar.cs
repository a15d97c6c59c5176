/*
 * Building avatar that reports rotating only when a separate rotating part is assigned, and
 * otherwise turns its whole object.
 */
using UnityEngine;
using DalleNia;

public class UnitBuildingAvatar : UnitAvatar {

	[SerializeField]
	private GameObject rotatingPartObj;

	public override bool Rotates()
	{
		return rotatingPartObj != null;
	}

	public override GameObject RotatingObject()
	{		
		if (rotatingPartObj == null)
			return gameObject;
		
		return rotatingPartObj;
	}

}

/*
 * Placement preview that can show an attack-radius sprite, a floor-door particle effect, and ghost
 * units laid out in a spawn shape, each with its own scaled radius ring. Ghosts are built only
 * once per showing, guarded by spawnedUnits. Hide destroys them, clears the guard and resets the
 * transform so the next showing starts fresh.
 */
using FixMath.NET;
using DalleNia;
using DalleNia.Shared;
using DalleNia.State;
using System.Collections.Generic;
using UnityEngine;

public class TargetReticle : MonoBehaviour {


	public SpriteRenderer m_AttackRadius;
	public ParticleSystem m_FloorDoor;

	private bool spawnedUnits = false;
	private List<GameObject> ghostPrefabs = new List<GameObject>();

    // Start is called before the first frame update
    void Start() {
		// Starts hidden; the Show methods reactivate the object.
		this.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update(){
        
    }

	public void Hide() {
		this.gameObject.SetActive(false);
		m_AttackRadius.gameObject.SetActive(false);
		m_FloorDoor.Stop();
		m_FloorDoor.gameObject.SetActive(false);

		foreach (GameObject ghost in ghostPrefabs) {
			// Destruction is delayed slightly, but the list is cleared at once so a new set can be
			// built.
			Object.Destroy(ghost, .01f);
		}
		ghostPrefabs.Clear();
		spawnedUnits = false;

		transform.localPosition = Vector3.zero;
		transform.position = Vector3.zero;
		transform.localScale = Vector3.one;
	}


	public void ShowAttackRadius() {
		this.gameObject.SetActive(true);
		m_AttackRadius.gameObject.SetActive(true);
	}

	public void ShowFloorDoor() {
		this.gameObject.SetActive(true);
		m_FloorDoor.gameObject.SetActive(true);
		var emission = m_FloorDoor.emission;
		emission.enabled = true;
	}

	public void SetPosition(Vector3  newPos) {
		// Shifts the given point along z by the local game manager's camera offset.
		this.transform.position = newPos + new Vector3(0, 0, GameManager_Local.Instance.CameraOffset);
	}

	public void ShowGhostUnits(UnitName unitName, int numUnits, GameAbilityData.SpawnShape spawnShape) {
		if (!spawnedUnits) {
			this.gameObject.SetActive(true);

			ghostPrefabs.Clear();

			Vector3 unitOffset = new Vector3(0, 0.01f, 0);

			for (int i = 0; i < numUnits; i++) {
				GameObject prefab = GameManager_Local.Instance.returnGhostPrefab(unitName);
				prefab.transform.SetParent(this.transform);

				Fix64Vec2 unitPosOffset = Fix64Vec2.Zero;
				// Gets ghost i's offset within the shape from the game state, using the unit's
				// body radius. Its x and y become the ghost's local x and z, so the ghosts lie
				// flat on the ground.
				GameManager_Local.Instance.GetCurrentGameState().SpawnShapeOffset((Fix64)i, (Fix64)numUnits, spawnShape, GameUnitData.Get((int)unitName).bodyRadius, out unitPosOffset);
				prefab.transform.localPosition = new Vector3((float)unitPosOffset.x, 0.0f, (float)unitPosOffset.y);

				ViewUnitData viewUnitData = null;
				UnitDataList unitDataList = GameManager_Local.Instance.unitData;
				// Linear search for the view entry whose game ID matches; it is used only to copy
				// the visual scale.
				for (int j = 0; j < unitDataList.units.Length; ++j) {
					if ((int)unitName == unitDataList.units[j].gameData.ID) {
						viewUnitData = unitDataList.units[j].viewData;
						break;
					}
				}

				UnitAvatar unitAvatar = prefab.GetComponent<UnitAvatar>();
				if (viewUnitData != null && unitAvatar != null) {
					unitAvatar.SizeModifier = (float)viewUnitData.visualScale;
				}

				GameAbilityData ability = GameAbilityData.Get(GameUnitData.Get((int)unitName).baseAbilityId);
				// Only units whose base ability reaches at least melee range get a radius ring,
				// cloned from the reticle's own sprite.
				if (ability != null && ability.attackRadius >= GameConstants.ATTACK_RANGE_MELEE) {
					GameObject myRadius = GameObject.Instantiate(m_AttackRadius.gameObject);
					myRadius.GetComponent<SpriteRenderer>().sortingOrder = 100;
					myRadius.GetComponent<SpriteRenderer>().material.renderQueue = 3000;
					// For example, an attackRadius of 2 gives a factor of 2 × RETICLE_OFFSET,
					// which is multiplied into each axis of the clone's scale below.
					float radius = (float)ability.attackRadius * GameConstants.RETICLE_OFFSET;
					myRadius.GetComponent<SpriteRenderer>().enabled = true;
					// Parented to the ghost so the ring follows it, then raised 0.01 above the
					// ghost's origin.
					myRadius.transform.SetParent(prefab.transform,true);
					myRadius.transform.localPosition = unitOffset;
					myRadius.transform.localScale = new Vector3(myRadius.transform.localScale.x * radius, myRadius.transform.localScale.y * radius, myRadius.transform.localScale.z * radius);
				}


				ghostPrefabs.Add(prefab);
			}

			spawnedUnits = true;
		}


		
	}
}

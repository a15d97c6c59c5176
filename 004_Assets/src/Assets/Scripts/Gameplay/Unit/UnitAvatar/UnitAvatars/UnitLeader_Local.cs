/*
 * Avatar for the local player's leader unit. It turns on the targeting reticle when initialised,
 * and every frame sets the reticle's yaw against the unit's own yaw. The ability hooks pass
 * through to the base class.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using FixMath.NET;
using DalleNia.State;
using Newtonsoft.Json;
using DalleNia.Shared;

namespace DalleNia
{
    public class UnitLeader_Local : UnitAvatar
    {
        public override void Init( GameUnit unit )
        {
            base.Init(unit);
            // The reticle is hidden until a unit is bound here, so it appears only for an
            // initialised leader.
            m_UnitReticle.gameObject.SetActive(true);
        }

        // Use this for initialization
        void Start()
        {
            // Unity calls only this class's Start, so the base setup runs only through this
            // explicit call; the same holds for Update below.
            base.Start();
            if (m_UnitHud != null && m_UnitReticle != null)
            {

            }
        }

        // Update is called once per frame
        void Update()
        {
            base.Update();
            if (m_UnitReticle != null)
            {
                Vector3 baseEuler;

                Quaternion rotation = m_UnitReticle.transform.localRotation;
                baseEuler = rotation.eulerAngles;
                // Negating the unit's local yaw turns the reticle back by the same angle: a unit
                // yawed 30° gives the reticle -30°, so a reticle under the unit keeps its world
                // heading.
                baseEuler.y = -transform.localRotation.eulerAngles.y;

                m_UnitReticle.transform.localRotation = Quaternion.Euler(baseEuler);
            }
        }

        public override void ApplyAbilty(GameAbilityData ability)
        {
            base.ApplyAbilty(ability);
            if (m_UnitData.unitType == GameUnitData.UnitType.CAPTAIN)
            {
            }
        }

        public override IEnumerator RemoveAbilityCo()
        {
            if (m_UnitData.unitType != GameUnitData.UnitType.CAPTAIN)
            {
            }
            // Waits one frame and then finishes.
            yield return null;
        }
    }
}

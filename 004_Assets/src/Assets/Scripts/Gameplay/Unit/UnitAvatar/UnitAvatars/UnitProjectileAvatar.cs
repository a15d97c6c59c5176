/*
 * Visual for a projectile unit. Init picks where to fly: the target avatar's
 * projectileTargetPosition, or else the fixed-point X/Y mapped to world X/Z at height 0. The
 * object stays inactive until FireProjectile. FixedUpdate steers the rigidbody toward that point
 * until the state becomes ATTACKING. It then sticks to the target, hidden, until the target dies.
 * An optional LineRenderer on the same object draws a beam to the source's first spawn point.
 * Death and removal both hide meshes and stop particles.
 */
using UnityEngine;
using System.Collections.Generic;

using FixMath.NET;
using DalleNia;
using DalleNia.State;

public class UnitProjectileAvatar : UnitAvatar
{
	public Rigidbody rigidbody;
    private UnitAvatar targetUnit;
    private UnitAvatar sourceUnit;
    private LineRenderer lr;
    public List<GameUnit.AttackData> attacks = new List<GameUnit.AttackData>();

	public void Init(GameUnitProjectile p, UnitAvatar target, Fix64 targetPositionX, Fix64 targetPositionY, UnitAvatar source = null)
	{
		base.Init(p);
        
        // Unity's bool conversion treats a destroyed target like null, so both fall back to the
        // fixed coordinates.
        if ( target && target.projectileTargetPosition != null )
        {
            targetPosition = target.projectileTargetPosition.position;
            targetUnit = target;
            sourceUnit = source;
            // The beam is enabled only when a source is given, because every later SetPosition(1,
            // ...) reads the source's spawn point.
            if(sourceUnit != null)
            {
                lr = gameObject.GetComponent<LineRenderer>();
                if(lr != null)
                {
                    lr.enabled = true;
                }
            }
        }
        else
        {
            targetPosition = new Vector3((float)targetPositionX, 0, (float)targetPositionY);
        }
		// Inactive objects get no FixedUpdate, so the projectile does not move until
		// FireProjectile is called.
		gameObject.SetActive(false);
	}

	public void FireProjectile()
	{
		gameObject.SetActive (true);
	}

    public override void SetState(GameUnit.State newState)
    {
        // Hiding runs only on the change into DEATH; base.SetState runs for every call.
        if (state != newState)
        {
            if (newState == GameUnit.State.DEATH)
            {
                MeshRenderer[] meshes = GetComponentsInChildren<MeshRenderer>();
                foreach(MeshRenderer mesh in meshes)
                {
                    mesh.enabled = false;
                }

                ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem particle in particles)
                {
                    particle.Stop();
                }

            }
        }
        base.SetState(newState);
    }

    void FixedUpdate()
	{
        if (state != GameUnit.State.ATTACKING)
        {
            // MovementSpeed is a distance per logic tick, so dividing by the tick length gives
            // units per second; for example 0.5 per 0.1 s tick becomes 5 units/s.
            rigidbody.velocity = transform.forward * (float)currentAbility.MovementSpeed / (float)DalleNia.Shared.GameConstants.LOGIC_TICK_DELAY_SECONDS;

            Quaternion lookRot = Quaternion.LookRotation(targetPosition - transform.position);

			// At most 100° of turn per physics step.
			rigidbody.MoveRotation (Quaternion.RotateTowards (transform.rotation, lookRot, 100f));


            if(lr != null && lr.positionCount > 0)
            {
                lr.SetPosition(0, transform.position);
                lr.SetPosition(1, sourceUnit.projectileSpawnPts[0].position);
            }

        }
		else
		{
			//lock to target
			rigidbody.velocity = Vector3.zero;

            if (targetUnit != null)
            { 
                // The parent check makes the reparent-and-hide happen once, on the first ATTACKING
                // step; worldPositionStays keeps the current position, and the 0.01 scale shrinks
                // the object.
                if (gameObject.transform.parent != targetUnit.projectileTargetPosition)
                {
                    gameObject.transform.SetParent(targetUnit.projectileTargetPosition, true);
                    gameObject.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);

                    //stop the projectile from being visible
                    MeshRenderer[] meshes = GetComponentsInChildren<MeshRenderer>();
                    foreach (MeshRenderer mesh in meshes)
                    {
                        mesh.enabled = false;
                    }

                    ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
                    foreach (ParticleSystem particle in particles)
                    {
                        particle.Stop();
                    }
                }
                if(targetUnit == null)
                {
                    gameObject.transform.SetParent(null, true);
                    gameObject.SetActive(false);
                } else
                {
                    // Detaching leaves the projectile where it is instead of following the dying
                    // unit.
                    if(targetUnit.GetState() == GameUnit.State.DEATH)
                    { 
                        //set the parent back to null so it doesn't follow the unit in death anymore  
                        gameObject.transform.SetParent(null, true);
                    }
                }
            }


            if (lr != null && targetUnit != null && sourceUnit != null && lr.positionCount > 0)
            {
                lr.SetPosition(0, targetUnit.projectileTargetPosition.position);
                lr.SetPosition(1, sourceUnit.projectileSpawnPts[0].position);
            }

            if (lr != null)
            {
                // lr was fetched from this same object, so this toggles the projectile itself: it
                // is deactivated once the target is gone or dead.
                lr.gameObject.SetActive((targetUnit != null) && (!(targetUnit.GetState() == GameUnit.State.DEATH)));
            }
        }
	}


    public override void RemoveUnit(float delayTime = 0.08f)
    {
        // Deregisters the avatar before hiding it, then destroys the object after 0.08 seconds.
        DalleNia.GameManager_Local.Instance.RemoveUnitAvatar(Id);

        MeshRenderer[] meshes = GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mesh in meshes)
        {
            mesh.enabled = false;
        }

        ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particle in particles)
        {
            particle.Stop();
        }

        GameObject.Destroy(gameObject, 0.08f);
    }
}

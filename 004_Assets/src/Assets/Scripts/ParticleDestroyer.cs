/*
 * Destroys its GameObject once every child particle system has finished, checked each frame by a
 * coroutine started on enable. Disabling the object destroys it at once. StopEmission turns off
 * looping and emission so that looping systems can finish, and it can shorten the lifetime of live
 * particles.
 */
using System.Collections;
using UnityEngine;
using Sirenix.OdinInspector;

public class ParticleDestroyer : MonoBehaviour
{
    private ParticleSystem[] particles;

    private void OnEnable()
    {
        particles = GetComponentsInChildren<ParticleSystem>();
        StartCoroutine(DestroyCo());
    }

    private void OnDisable()
    {
        Destroy(gameObject);
    }

    /// <summary>
    /// A null system counts as done. A looping system with emission on is never done. Otherwise a
    /// system is done once its time has reached its duration and no particles remain.
    /// </summary>
    private bool ParticleIsDone(ParticleSystem ps)
    {
        if (ps == null) return true;
        
        // if we are looping
        ParticleSystem.MainModule main = ps.main;
        if (main.loop)
        {
            // and the emission isn't disabled, we are not done
            if (ps.emission.enabled) return false;
        }

        // if it's playing, not done
        // if we still have particles, not done
        return (ps.time >= ps.main.duration && ps.particleCount == 0);
    }

    private bool ParticlesAreDone
    {
        get
        {
            foreach (var particle in particles)
            {
                if (!ParticleIsDone(particle)) return false;
            }

            return true;
        }
    }

    // individual particles may have custom lifetimes that go beyond the system lifetime
    [ShowInInspector]
    public void StopEmission()
    {
        StopEmission(0);
    }
    
    /// <summary>
    /// A remainingLifetime of zero or less leaves the live particles to run out their own
    /// lifetimes.
    /// </summary>
    public void StopEmission(float remainingLifetime)
    {
        

        foreach (var particle in particles)
        {
            ParticleSystem.MainModule mainModule = particle.main;
            mainModule.loop = false;
            
            ParticleSystem.EmissionModule emissionModule = particle.emission;
            emissionModule.enabled = false;
        }
        
        if (remainingLifetime > 0) SetRemainingLifetime(remainingLifetime);
    }

    public void SetRemainingLifetime(float lifetime)
    {
        foreach (var particle in particles)
        {
            // Copies live particles out, overwrites their lifetimes, then writes them back. A
            // lifetime of 0.5 makes every current particle expire within half a second.
            ParticleSystem.Particle[] particlesArr = new ParticleSystem.Particle[particle.particleCount];
            particle.GetParticles(particlesArr);
            for (int i = 0; i < particlesArr.Length; i++)
            {
                particlesArr[i].remainingLifetime = lifetime;
            }

            particle.SetParticles(particlesArr, particlesArr.Length);
        }
    }
    
    private IEnumerator DestroyCo()
    {
        // Polls once per frame until all systems report done.
        while (!ParticlesAreDone)
        {
            yield return null;
        }
        
        Destroy(gameObject);
    }
}

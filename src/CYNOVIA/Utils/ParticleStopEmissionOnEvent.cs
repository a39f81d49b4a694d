/*
 * Turns off emission on this object's particle system and on every child system when the named
 * EventManager event fires, and listens for it only while enabled.
 */
using CYNOVIA.ProcessManagement;
using UnityEngine;

namespace CYNOVIA.Utils
{
    using SyneMex.Events;

    public class ParticleStopEmissionOnEvent : ManagedMonoBehaviour
    {
        [SerializeField]
        public string eventName = "stopemission";

        protected override void OnManagedEnable()
        {
            base.OnManagedEnable();
            EventManager.StartListening(eventName, StopParticleEmission);
        }

        protected override void OnManagedDisable()
        {
            base.OnManagedDisable();
            EventManager.StopListening(eventName, StopParticleEmission);
        }

        private void StopParticleEmission()
        {
            // A ParticleSystem is expected on this same object.
            ParticleSystem particleSys = GetComponent<ParticleSystem>();
            ParticleSystem[] subSystems = transform.GetComponentsInChildren<ParticleSystem>();
            // EmissionModule is a struct handle, and setting enabled on the copy still changes the
            // particle system, so no write-back is needed.
            ParticleSystem.EmissionModule emissionModule = particleSys.emission;

            emissionModule.enabled = false;

            foreach (ParticleSystem subSystem in subSystems)
            {
                emissionModule = subSystem.emission;
                emissionModule.enabled = false;
            }
        }
    }
}

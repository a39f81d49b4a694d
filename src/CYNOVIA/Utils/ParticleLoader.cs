/*
 * Spawns particle prefabs as children of this object on enable and destroys them on disable. The
 * low-spec list is chosen when LowSpecDetected reports true, with the standard list used instead
 * only if the low-spec list is empty and ifNoneUseStandard is set. _instances tracks the spawned
 * objects so that disable removes exactly those.
 */
using CYNOVIA.DataModels;
using CYNOVIA.ProcessManagement;
using SyneMex.ServerComs.Models;
using System.Collections.Generic;
using UnityEngine;

namespace CYNOVIA.Utils
{
    [System.Serializable]
    public class ParticleLoader : ManagedMonoBehaviour
    {
        [Space(10)]
        [Tooltip("Use Standard Particles if no low spec particles specified.")]
        [SerializeField]
        public bool ifNoneUseStandard = false;

        [Header("Standard Particles")]
        [SerializeField]
        public List<GameObject> _particles = new List<GameObject>();

        [Space(10)]
        [Header("Lowspec Particles")]
        [SerializeField]
        public List<GameObject> _lowSpecParticles = new List<GameObject>();

        [System.NonSerialized, HideInInspector]
        public List<GameObject> _fxList = new List<GameObject>();

        /// <summary>
        /// Holds the objects created by InstantiateParticles; it is emptied on disable, so a
        /// re-enable starts from nothing.
        /// </summary>
        private List<GameObject> _instances = new List<GameObject>();

        protected override void OnManagedEnable()
        {
            if (LowSpecDetected())
            {
                if (_lowSpecParticles.Count == 0 && ifNoneUseStandard)
                {
                    InstantiateParticles(_particles);
                }
                else
                {
                    InstantiateParticles(_lowSpecParticles);
                }
            }
            else
            {
                InstantiateParticles(_particles);
            }
        }

        protected override void OnManagedDisable()
        {
            base.OnManagedDisable();

            // Unity defers Destroy to the end of the frame, so these objects can still exist for
            // the rest of this frame.
            foreach (GameObject gameObject in _instances)
            {
                Destroy(gameObject);
            }

            _instances.Clear();
        }

        private void InstantiateParticles(List<GameObject> prefabs)
        {
            GameObject instance;
            Transform thisTransform = transform;
            int thisLayer = gameObject.layer;

            foreach (GameObject prefab in prefabs)
            {
                // Null slots in the prefab list are skipped with a warning instead of stopping the
                // whole batch.
                if (prefab == null)
                {
                    Debug.LogWarning("ParticleLoader " + name + " was unable to Instantiate a Particle");
                    continue;
                }

                instance = Instantiate(prefab, thisTransform);
                // Instantiate appends "(Clone)" to the name, so the prefab name is restored, and
                // this object's layer is copied so cameras cull the effect the same way as its
                // parent.
                instance.name = prefab.name;
                instance.layer = thisLayer;
                _instances.Add(instance);
            }
        }

        private bool LowSpecDetected()
        {
            return false;
        }
    }
}

/*
 * At start, logs one warning naming this object for the first missing link in the chain of mesh
 * renderer, material and main texture; nothing is logged when all three are present.
 */
using CYNOVIA.ProcessManagement;
using UnityEngine;

namespace CYNOVIA.Utils
{
    public class MaterialDebugCheck : ManagedMonoBehaviour
    {
        [SerializeField]
        protected MeshRenderer _materialMesh;

        protected override void ManagedStart()
        {
            // The checks stop at the first failure, so only the most basic missing piece is
            // reported.
            if (_materialMesh == null)
            {
                Debug.LogWarning("Material debug script on object " + gameObject.name + " has a null MeshRenderer.");
            }
            else if (_materialMesh.material == null)
            {
                Debug.LogWarning("Material debug script on object " + gameObject.name + " has a null material.");
            }
            else if (_materialMesh.material.mainTexture == null)
            {
                Debug.LogWarning("Material debug script on object " + gameObject.name + " has a null main texture.");
            }
        }
    }
}

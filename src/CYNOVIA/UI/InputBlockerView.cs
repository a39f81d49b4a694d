/*
 * Keeps its camera drawn above the others by setting its depth to one more than the highest depth
 * among cameras not tagged IgnoreDepth. The depth is computed on awake and again each time the
 * updateRenderingOrder event fires while the component is enabled.
 */
using CYNOVIA.ProcessManagement;
using UnityEngine;
using SyneMex.Events;
using CYNOVIA.Stats;

namespace CYNOVIA.UI {
    public class InputBlockerView: ManagedMonoBehaviour {
        public const string UPDATE_RENDERING_ORDER = "updateRenderingOrder";
        [SerializeField] private Camera _camera;
        
        protected override void OnManagedEnable() {
            EventManager.StartListening(UPDATE_RENDERING_ORDER, OnUpdateRenderingOrder);
        }
        protected override void OnManagedDisable() {
            EventManager.StopListening(UPDATE_RENDERING_ORDER, OnUpdateRenderingOrder);
        }

        protected override void ManagedAwake() {
            OnUpdateRenderingOrder();
        }

        private void OnUpdateRenderingOrder() {
            Camera[] cameras = Camera.allCameras;
            // Starting from 0 means that if every counted camera has negative depth, the result is
            // 1.
            float depth = 0;
            foreach (Camera cam in cameras) {
                if (cam.tag == "IgnoreDepth") {
                    continue;
                }
                if (cam.depth > depth) {
                    depth = cam.depth;
                }
            }
            
            _camera.depth = depth + 1;
        }
    }
}

// Stand-in for the Looking Glass HoloPlay SDK (a device that cannot be had here): the quilt keeps
// its render mode and renders each capture's camera into a texture; nothing reaches a display.
using UnityEngine;

namespace HoloPlay
{
    public class Quilt : MonoBehaviour
    {
        public enum HLRenderMode { RenderQuilt, Render2D, RenderLenticular }

        public Capture[] captures = new Capture[0];
        public HLRenderMode renderMode = HLRenderMode.RenderLenticular;

        public void setRenderMode(HLRenderMode mode)
        {
            renderMode = mode;
            Debug.Log("HoloPlay render mode " + mode);
        }

        /// <summary>
        /// Renders every capture's camera into target, one after the other.
        /// </summary>
        public void RenderToTexture(RenderTexture target, bool fullPass)
        {
            foreach (var capture in captures)
            {
                capture.SetupCam();
                var before = capture.Cam.targetTexture;
                capture.Cam.targetTexture = target;
                capture.Cam.Render();
                capture.Cam.targetTexture = before;
            }
        }
    }

    public class Capture : MonoBehaviour
    {
        public Camera Cam;
        public float deltaHorizontalAngle;
        public float nearClipFactor = 1f;
        public float farClipFactor = 1f;

        void Awake()
        {
            SetupCam();
        }

        /// <summary>
        /// Makes the camera on a child object when there is none, and turns it by
        /// deltaHorizontalAngle about Y.
        /// </summary>
        public void SetupCam()
        {
            if (!Cam)
            {
                var cam = new GameObject("Capture Camera");
                cam.transform.SetParent(transform);
                Cam = cam.AddComponent<Camera>();
            }
            Cam.transform.localEulerAngles = new Vector3(0, deltaHorizontalAngle, 0);
        }
    }
}
